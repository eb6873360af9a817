using System;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// Result of an apply (mirror of Torritix.Obviria.Update.ApplyOperationResult, mapped by JSON).
    /// </summary>
    [DataContract(Name = "ApplyOperationResult")]
    [Serializable]
    public class ApplyOperationResult
    {
        public ApplyOperationResult()
        {
        }

        public ApplyOperationResult(bool isRebootRequired)
        {
            IsRebootRequired = isRebootRequired;
        }

        [DataMember(Name = "IsRebootRequired", IsRequired = false)]
        public bool IsRebootRequired { get; protected set; }
    }
}
