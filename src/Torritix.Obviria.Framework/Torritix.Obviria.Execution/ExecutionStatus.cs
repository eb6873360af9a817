namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Encapsulates various statuses of an execution operation
    /// </summary>
    public enum ExecutionStatus
    {
        /// <summary>
        /// Zero is the enum default, so an unassigned status reads as Waiting.
        /// </summary>
        Waiting = 0,
        Executing,
        Completed,
        Canceled,
        Failed
    }
}
