using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A custom notification set by an administrator (IUpdate.ExecuteCustomNotificationCommand): kept as an XML
    /// file by the service and read back by the clients (IUpdate.GetCustomNotificationDetails).
    /// </summary>
    [DataContract]
    [Serializable]
    public class CustomNotificationXML
    {
        [DataMember] public string heading;

        [DataMember] public string body;

        /// <summary>When to show the notification (en-US date and time).</summary>
        [DataMember] public string timestamp;
    }
}
