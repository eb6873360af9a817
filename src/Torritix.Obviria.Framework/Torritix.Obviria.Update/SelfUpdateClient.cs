using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// What the service does when a self-update of a registered application is available: run the callback the
    /// application registered. The registration names it StartDUCP (it keeps the callback), the scan that finds the
    /// update ExecuteCustomUpdater (it runs the callback): one action.
    /// </summary>
    [DataContract]
    public enum UpdateAction
    {
        [EnumMember] StartDUCP = 0,
        [EnumMember] ExecuteCustomUpdater = StartDUCP
    }

    /// <summary>
    /// An application registering for self-update notification (IUpdate.RegisterForSelfUpdate).
    /// </summary>
    [DataContract]
    [Serializable]
    public class SelfUpdateClient
    {
        [DataMember] public string AppName { get; set; }

        [DataMember] public string ComponentID { get; set; }

        [DataMember] public UpdateAction UpdateAction { get; set; }

        [DataMember] public string Callback { get; set; }
    }
}
