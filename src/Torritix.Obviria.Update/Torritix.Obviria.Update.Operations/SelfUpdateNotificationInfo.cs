using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Body of the "SelfUpdateAvailable" broadcast (ServiceStateMonitor.SendNotification): a self-update is available
    /// for a registered application. Same data contract as the Bradbury client's copy
    /// (Torritix.DCF.UA.Bradbury.API.Models.SelfUpdateNotificationInfo), which parses it.
    /// </summary>
    [DataContract(Name = "SelfUpdateNotificationInfo")]
    internal sealed class SelfUpdateNotificationInfo : EventArgs
    {
        public SelfUpdateNotificationInfo(string componentID, string appVersion, string releaseID)
        {
            CompomentID = componentID;
            AppVersion = appVersion;
            ReleaseID = releaseID;
        }

        [DataMember(Name = "CompomentID")]
        public string CompomentID { get; private set; }

        [DataMember(Name = "AppVersion")]
        public string AppVersion { get; private set; }

        [DataMember(Name = "ReleaseID")]
        public string ReleaseID { get; private set; }
    }
}
