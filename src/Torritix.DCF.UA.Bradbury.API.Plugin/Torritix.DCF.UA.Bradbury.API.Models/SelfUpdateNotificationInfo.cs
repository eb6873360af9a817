/*
 * Event payload carrying a component id, app version and release id, serialized as a data
 * contract. Private setters mean the values are fixed by the three-argument constructor or by
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    [DataContract(Name = "SelfUpdateNotificationInfo")]
    public class SelfUpdateNotificationInfo : EventArgs 
    {
        /// <summary>
        /// The serialized name uses the same spelling as the property, so renaming either one
        /// changes the wire contract.
        /// </summary>
        [DataMember(Name = "CompomentID")]
        public string CompomentID { get; private set; }

        [DataMember(Name = "AppVersion")]
        public string AppVersion { get; private set; }

        [DataMember(Name = "ReleaseID")]
        public string ReleaseID { get; private set; }

        public SelfUpdateNotificationInfo(string componentID, string appVersion, string releaseID)
        {
            CompomentID = componentID;
            AppVersion = appVersion;
            ReleaseID = releaseID;
        }

        /// <summary>
        /// Constructor. Needed for WCF
        /// </summary>
        public SelfUpdateNotificationInfo() { }
    }
}
