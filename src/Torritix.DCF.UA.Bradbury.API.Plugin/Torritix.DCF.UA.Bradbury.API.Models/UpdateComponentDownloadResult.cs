/*
 * Pairs one update package with its download result code. The only constructor takes both values,
 * and the setters are protected.
 */
using Torritix.DCF.UA.Bradbury.API.Enums;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// No parameterless constructor is declared, but data contract deserialization does not call
    /// constructors, so instances can still be read back.
    /// </summary>
    [DataContract]
    public class UpdateComponentDownloadResult
    {
        [DataMember(Name = "Code", IsRequired = false)]
        public DownloadResultCode Code { get; protected set; }

        [DataMember(Name = "UpdateComponent", IsRequired = false)]
        public TorritixUpdatePackageInfo UpdateComponent { get; protected set; }

        public UpdateComponentDownloadResult(DownloadResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            this.Code = code;
            this.UpdateComponent = updateComponent;
        }
    }
}
