/*
 * Describes a stage either by a single duration or by a list of items whose durations add up to
 * it; each of the two setters overwrites the other.
 */
using System;
using System.Linq;

namespace Torritix.Obviria.Update
{
    internal sealed class StubStageInfo
    {
        private TimeSpan _Duration;
        private StubItemInfo[] _ItemInfoArray;

        public ProgressStage Stage { get; set; }

        public TimeSpan Duration
        {
            get { return _Duration; }
            set
            {
                _ItemInfoArray = null;
                _Duration = value;
            }
        }

        public StubItemInfo[] ItemInfoArray
        {
            get { return _ItemInfoArray; }
            set
            {
                // Example: items of 2 s and 3 s give a Duration of 5 s, and null gives zero;
                // setting Duration afterwards discards the items.
                _Duration = value != null ? value.Aggregate(TimeSpan.Zero, (current, next) => current + next.Duration) : TimeSpan.Zero;
                _ItemInfoArray = value;
            }
        }
    }
}
