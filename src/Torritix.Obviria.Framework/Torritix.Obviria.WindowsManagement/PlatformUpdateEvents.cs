using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The UpdateEvents class of the root\Torritix\PlatformUpdateEvents WMI namespace, served by the
    /// "WindowsManagement.Principal" module: one instance per installed update.
    /// </summary>
    [ServiceContract]
    public interface IUpdateEvents
    {
        /// <summary>Creates (or replaces) the instance of an update's install event.</summary>
        [OperationContract]
        void CreateInstance(string updateReleaseId, int componentType, int eventType, int executionReturnCode);
    }

    /// <summary>
    /// The PenetrationRate class of the root\Torritix\PlatformUpdateEvents WMI namespace (one instance).
    /// </summary>
    [ServiceContract]
    public interface IPenetrationRate
    {
        /// <summary>The current rate, or null when no instance exists.</summary>
        [OperationContract]
        string Get();

        /// <summary>Creates the instance holding the rate.</summary>
        [OperationContract]
        void CreateInstance(string penetrationRate);
    }

    /// <summary>
    /// The NonComplianceList class of the root\Torritix\PlatformUpdateEvents WMI namespace (one instance).
    /// </summary>
    [ServiceContract]
    public interface INonComplianceList
    {
        /// <summary>The current list, or null when no instance exists.</summary>
        [OperationContract]
        string Get();

        /// <summary>Creates the instance holding the list.</summary>
        [OperationContract]
        void CreateInstance(string nonComplianceList);
    }
}
