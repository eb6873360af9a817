using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Why a requested update (SWB) was found not applicable when download/apply validated it against a fresh scan.
    /// </summary>
    [DataContract(Name = "ExtendedNotApplicableReturnCode")]
    public enum ExtendedNotApplicableReturnCode
    {
        [EnumMember] None = 0,
        [EnumMember] NotApplicableAsObselete = 1,
        [EnumMember] HigherVersionAvailable = 2,
        [EnumMember] BlockListed = 3,
        [EnumMember] InstallationSuccess = 4,
        [EnumMember] InstallationFailed = 5,
        [EnumMember] MetaDataChange = 6,
        [EnumMember] ScanError = 7
    }

    /// <summary>
    /// A requested update (by release ID) and, once validated, why it is not applicable.
    /// </summary>
    [DataContract(Name = "RequestedSWB")]
    public class RequestedSWB
    {
        public RequestedSWB() { }

        public RequestedSWB(string releaseID, ExtendedNotApplicableReturnCode extendedNotApplicableReturnCode)
        {
            ReleaseID = releaseID;
            ExtendedNotApplicableReturnCode = extendedNotApplicableReturnCode;
        }

        [DataMember] public string ReleaseID { get; set; }
        [DataMember] public ExtendedNotApplicableReturnCode ExtendedNotApplicableReturnCode { get; set; }
        /// <summary>The validation scan's return code when it did not succeed.</summary>
        [DataMember] public ExtendedApplicableUpdatesData.ScanReturnCodes? ScanReturnCode { get; set; }
    }

    /// <summary>
    /// The updates requested by the current apply: the scan's analyzers mark in place those they drop and why.
    /// </summary>
    public static class ListOfRequestedSWB
    {
        private static List<RequestedSWB> _RequestedSWBs = new List<RequestedSWB>();

        /// <summary>Set by the analyzer so that the next dedup marks requests dropped for a higher version.</summary>
        public static bool ExecuteHigherVersionCheck { get; set; }

        public static void SetEmptyReqSWBList()
        {
            _RequestedSWBs = new List<RequestedSWB>();
        }

        public static void SetListOfRequestedSWBs(List<RequestedSWB> requestedSWBs)
        {
            _RequestedSWBs = requestedSWBs ?? new List<RequestedSWB>();
        }

        /// <summary>The live list (callers update its items).</summary>
        public static List<RequestedSWB> GetListofRequestedSWB()
        {
            return _RequestedSWBs;
        }

        public static void ClearListOfRequestedSWBs()
        {
            _RequestedSWBs = new List<RequestedSWB>();
            ExecuteHigherVersionCheck = false;
        }
    }
}
