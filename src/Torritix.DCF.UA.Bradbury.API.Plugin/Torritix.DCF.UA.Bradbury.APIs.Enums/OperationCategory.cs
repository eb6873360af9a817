namespace Torritix.DCF.UA.Bradbury.APIs.Enums
{
    /// <summary>
    /// Category of the operation the update service runs (mirror of Torritix.Obviria.Configuration.ServiceStateMonitor.OperationCategory, same values).
    /// </summary>
    public enum OperationCategory
    {
        None = 0,
        Scan,
        FindUpdates,
        Busy,
        Update,
        UpdateApplyOperation,
        UpdateIsv
    }
}
