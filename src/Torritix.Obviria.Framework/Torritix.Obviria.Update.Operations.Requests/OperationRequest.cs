using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations.Requests
{
    /// <summary>
    /// What a client asked an operation of the update service for: who asked and through which call.
    /// Returned to the clients by IUpdate.GetCurrentOperationRequest.
    /// </summary>
    [DataContract]
    [KnownType(typeof(UpdatesApplyRequest))]
    [KnownType(typeof(DriverRestoreRequest))]
    [Serializable]
    public class OperationRequest
    {
        public OperationRequest(ApplicationInfo applicationInfo, string invocationName)
        {
            ApplicationInfo = applicationInfo;
            InvocationName = invocationName;
        }

        /// <summary>The application that started the operation.</summary>
        [DataMember] public ApplicationInfo ApplicationInfo { get; private set; }

        /// <summary>The name of the service call that started the operation.</summary>
        [DataMember] public string InvocationName { get; private set; }

        /// <summary>The name of the application that started the operation.</summary>
        public string ApplicationName => ApplicationInfo?.Name;
    }

    /// <summary>
    /// Request of the ApplyUpdates operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdatesApplyRequest : OperationRequest
    {
        public UpdatesApplyRequest(
            ApplicationInfo applicationInfo,
            string invocationName,
            List<TorritixUpdatePackageInfo> updateComponents,
            bool rebootConsent,
            Dictionary<string, object> extendedParameters)
            : base(applicationInfo, invocationName)
        {
            UpdateComponents = updateComponents;
            RebootConsent = rebootConsent;
            ExtendedParameters = extendedParameters;
        }

        [DataMember] public List<TorritixUpdatePackageInfo> UpdateComponents { get; private set; }

        [DataMember] public bool RebootConsent { get; private set; }

        [DataMember] public Dictionary<string, object> ExtendedParameters { get; private set; }
    }

    /// <summary>
    /// Request of the ApplyDriverRestore operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DriverRestoreRequest : OperationRequest
    {
        public DriverRestoreRequest(
            ApplicationInfo applicationInfo,
            string invocationName,
            bool rebootConsent,
            Dictionary<string, object> extendedParameters)
            : base(applicationInfo, invocationName)
        {
            RebootConsent = rebootConsent;
            ExtendedParameters = extendedParameters;
        }

        [DataMember] public bool RebootConsent { get; private set; }

        [DataMember] public Dictionary<string, object> ExtendedParameters { get; private set; }
    }
}
