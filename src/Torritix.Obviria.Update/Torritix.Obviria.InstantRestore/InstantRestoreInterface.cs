namespace Torritix.Obviria.InstantRestore
{
    /// <summary>
    /// The instant-restore provider an update operation asks for a restore point before it applies updates.
    /// </summary>
    public interface InstantRestoreInterface
    {
        /// <summary>
        /// Creates a restore point with the given description; true when it was created.
        /// </summary>
        bool CreateInstantRestorePoint(string description);
    }
}
