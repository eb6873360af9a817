/*
 * Pairs one update package with its apply outcome. The outcome is stored as a raw integer, so a
 * serialized number that matches no known enum member still round-trips and is read back as an
 * unknown code.
 */
using System;
using System.Runtime.Serialization;
using Torritix.DCF.UA.Bradbury.APIs.Enums;
using Torritix.DCF.UA.Bradbury.API.Interfaces.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    [DataContract(Name = "ExtensibleUpdateComponentApplyResult")]
    [Serializable]
    public class ExtensibleUpdateComponentApplyResult
    {
        /// <summary>
        /// This member is private but still serialized, so it holds whatever number arrived on the
        /// wire; Code is the only typed view of it.
        /// </summary>
        [DataMember(Name = "ExtensibleCodeInt", IsRequired = false)]
        private int ExtensibleCodeInt { get; set; }

        [DataMember(Name = "UpdateComponent", IsRequired = false)]
        public TorritixUpdatePackageInfo UpdateComponent { get; set; }

        public ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode extensibleCode, TorritixUpdatePackageInfo updateComponent)
        {
            this.ExtensibleCodeInt = (int)extensibleCode;
            this.UpdateComponent = updateComponent;
        }

        public ExtensibleUpdateComponentApplyResult() { }

        public ExtensibleApplyResultCode Code
        {
            get
            {
                var code = ExtensibleCodeInt;
                // Enum.IsDefined accepts only declared members, so any other integer falls back to
                // UnknownCode instead of becoming an undefined enum value.
                if (Enum.IsDefined(typeof(ExtensibleApplyResultCode), code))
                {
                    return (ExtensibleApplyResultCode)code;
                }
                else
                {
                    return ExtensibleApplyResultCode.UnknownCode;
                }
            }
        }
    }
}
