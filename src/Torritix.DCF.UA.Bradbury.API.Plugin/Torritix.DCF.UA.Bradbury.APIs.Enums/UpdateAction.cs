namespace Torritix.DCF.UA.Bradbury.APIs.Enums
{
    /// <summary>
    /// What the service does when an update is available for an application registered for self update
    /// (mirror of Torritix.Obviria.Update.UpdateAction).
    /// </summary>
    public enum UpdateAction
    {
        StartDUCP = 0,
        ExecuteCustomUpdater = StartDUCP
    }
}
