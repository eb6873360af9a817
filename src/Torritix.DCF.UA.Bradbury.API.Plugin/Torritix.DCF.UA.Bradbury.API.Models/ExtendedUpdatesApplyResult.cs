/*
 * Carries the result of an apply operation as a data contract: a list of per-component apply
 * outcomes, an optional validation scan result, and a private key/value bag of extra results. The
 * reboot flag is passed on to the base class.
 */
using Torritix.DCF.UA.Bradbury.APIs.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    [DataContract(Name = "ExtendedUpdatesApplyResult")]
    [Serializable]
    public class ExtendedUpdatesApplyResult : ApplyOperationResult
    {
        [DataMember(Name = "ExtendedResults", IsRequired = false)]
        private Dictionary<string, object> _ExtendedResults = new Dictionary<string, object>();

        [DataMember(Name = "ValidationScanResult", IsRequired = false)]
        public ExtendedApplicableUpdatesData ValidationScanResult { get; protected set; }

        public bool TryGetExtendedResult(string key, out object result)
        {
            // Data contract deserialization does not run field initializers, so the dictionary can
            // arrive null and is recreated here on first lookup. A missing key returns false with
            // a null result.
            return (_ExtendedResults ?? (_ExtendedResults = new Dictionary<string, object>())).TryGetValue(key, out result);
        }

        [DataMember(Name = "ExtensibleUpdateComponentApplyResultList", IsRequired = false)]
        public List<ExtensibleUpdateComponentApplyResult> UpdateComponentApplyResultList { get; set; }

        public ExtendedUpdatesApplyResult(List<ExtensibleUpdateComponentApplyResult> extensibleUpdateComponentApplyResultList, ExtendedApplicableUpdatesData validationScanResult, bool isRebootRequired) : base(isRebootRequired)
        {
            this.UpdateComponentApplyResultList = extensibleUpdateComponentApplyResultList;
            this.ValidationScanResult = validationScanResult;
        }
        public ExtendedUpdatesApplyResult() : base() { }
    }
}
