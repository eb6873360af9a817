/*
 * Wraps per-component download results as a serializable list. The list is set only by the
 * constructor or by deserialization, and the parameterless constructor leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    [DataContract(Name = "UpdatesDownloadResult")]
    [Serializable]
    public class UpdatesDownloadResult
    {
        [DataMember(Name = "UpdateComponentDownloadResultList", IsRequired = false)]
        public List<UpdateComponentDownloadResult> UpdateComponentDownloadResultList { get; protected set; }

        public UpdatesDownloadResult() { }

        public UpdatesDownloadResult(List<UpdateComponentDownloadResult> updateComponentDownloadResultList)
        {
            UpdateComponentDownloadResultList = updateComponentDownloadResultList;
        }
    }
}
