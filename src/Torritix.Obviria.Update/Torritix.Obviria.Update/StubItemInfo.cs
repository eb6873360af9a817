/*
 * Pairs an item name with a duration, and StubStageInfo adds these durations up.
 */
using System;

namespace Torritix.Obviria.Update
{
    internal sealed class StubItemInfo
    {
        public string ItemName { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
