using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about update item progress.
    /// </summary>
    public sealed class UpdateProgressInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the unique identifier corresponding to the associated request and response.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid UniqueID { get; }

        /// <summary>
        /// Gets the zero-based index of the current update item being progressed.
        /// </summary>
        /// <value>The zero-based index.</value>
        public int Current { get; }

        /// <summary>
        /// Gets the total number of update items that will be progressed.
        /// </summary>
        /// <value>The total number.</value>
        public int Total { get; }

        /// <summary>
        /// Gets the not localized name of the item being updated, as opposed to a description.
        /// </summary>
        /// <value>The not localized name of the item being updated.</value>
        public string Name { get; }

        /// <summary>
        /// Gets an <see cref="UpdateState"/> enumeration value of the state of the update item being progressed.
        /// </summary>
        /// <value>An <see cref="UpdateState"/> enumeration value.</value>
        public UpdateState State { get; }

        /// <summary>
        /// Gets the intra-update item completion in the range 0.0 - 1.0 (0 - 100%).
        /// </summary>
        /// <value>A value in the range 0.0 - 1.0.</value>
        public float ItemCompletion { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateProgressInfo" /> class.
        /// </summary>
        /// <param name="uniqueID">The unique identifier corresponding to the associated request and response.</param>
        /// <param name="current">The zero-based index of the update item being progressed.</param>
        /// <param name="total">The total number of update items that will be progressed.</param>
        /// <param name="name">The not localized name of the item being updated, as opposed to a description.</param>
        /// <param name="updateState">An <see cref="UpdateState"/> enumeration value of the state of the item being progressed.</param>
        /// <param name="itemCompletion">The item completion in the range 0.0 - 1.0 (0 - 100%).</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="itemCompletion"/> must be in the range 0.0 - 1.0.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        public UpdateProgressInfo(Guid uniqueID, int current, int total, string name, UpdateState updateState, float itemCompletion)
        {
            // The bounds are inclusive: 0 and 1 pass, while -0.01 or 1.01 throw. This check runs
            // before the null check on name, so a bad completion value with a null name raises
            // ArgumentOutOfRangeException.
            if (itemCompletion < 0f || itemCompletion > 1f)
            {
                throw new ArgumentOutOfRangeException(nameof(itemCompletion) + " is expected to be in the range from 0 to 1");
            }

            UniqueID = uniqueID;
            // current and total are stored unchecked. Current is zero-based, so the third of 4
            // items reports Current 2 and Total 4.
            Current = current;
            Total = total;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            State = updateState;
            ItemCompletion = itemCompletion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateProgressInfo"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="updateProgressInfo">The update progress information object to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="updateProgressInfo" /> is <see langword="null" />.</exception>
        public UpdateProgressInfo(UpdateProgressInfo updateProgressInfo)
        {
            if (updateProgressInfo == null)
            {
                throw new ArgumentNullException(nameof(updateProgressInfo));
            }
            // The copy keeps the identifier, so the progress still maps to the same item.
            UniqueID = updateProgressInfo.UniqueID;
            Current = updateProgressInfo.Current;
            Total = updateProgressInfo.Total;
            Name = updateProgressInfo.Name;
            State = updateProgressInfo.State;
            ItemCompletion = updateProgressInfo.ItemCompletion;
        }
    }
}
