using System;
using System.Linq;
using System.Management;
using System.ServiceModel;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    #region UpdateEvents

    /// <summary>
    /// The UpdateEvents class of root\Torritix\PlatformUpdateEvents (defined by the update module): one instance per
    /// installed update, keyed by its release ID.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class UpdateEvents : IUpdateEvents
    {
        /// <summary>Creates (or replaces) the instance of an update's install event.</summary>
        public void CreateInstance(string updateReleaseId, int componentType, int eventType, int executionReturnCode)
        {
            PlatformUpdateEventsNamespace.CreateInstance("UpdateEvents",
                instance =>
                {
                    instance["SWBReleaseID"] = updateReleaseId;
                    instance["ComponentType"] = componentType;
                    instance["EventType"] = eventType;
                    instance["ExecutionReturnCode"] = executionReturnCode;
                });
        }
    }

    #endregion

    #region PenetrationRate

    /// <summary>
    /// The PenetrationRate class of root\Torritix\PlatformUpdateEvents (defined by the update module): one instance
    /// holding the up-to-date rate.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class PenetrationRate : PlatformUpdateEventsValue, IPenetrationRate
    {
        public PenetrationRate()
            : base("PenetrationRate", "UpToDateRate")
        {
        }
    }

    #endregion

    #region NonComplianceList

    /// <summary>
    /// The NonComplianceList class of root\Torritix\PlatformUpdateEvents (defined by the update module): one instance
    /// holding the list of the updates not applied.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class NonComplianceList : PlatformUpdateEventsValue, INonComplianceList
    {
        public NonComplianceList()
            : base("NonComplianceList", "NCUpdateList")
        {
        }
    }

    #endregion

    #region Single-value classes

    /// <summary>
    /// A class of root\Torritix\PlatformUpdateEvents whose one instance holds one value (its key property).
    /// </summary>
    public abstract class PlatformUpdateEventsValue
    {
        private readonly string _ClassName;

        private readonly string _PropertyName;

        protected PlatformUpdateEventsValue(string className, string propertyName)
        {
            _ClassName = className;
            _PropertyName = propertyName;
        }

        /// <summary>The current value, or null when no instance exists.</summary>
        public string Get()
        {
            return PlatformUpdateEventsNamespace.GetValue(_ClassName, _PropertyName);
        }

        /// <summary>Creates the instance holding the value.</summary>
        public void CreateInstance(string value)
        {
            PlatformUpdateEventsNamespace.CreateInstance(_ClassName, instance => instance[_PropertyName] = value);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Instances of the classes of root\Torritix\PlatformUpdateEvents.
    /// </summary>
    internal static class PlatformUpdateEventsNamespace
    {
        #region Logger

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatformUpdateEventsNamespace));

        #endregion

        private const string NAMESPACE_PATH = @"root\Torritix\PlatformUpdateEvents";

        /// <summary>Creates an instance of the class, its properties set by <paramref name="setProperties"/>.</summary>
        internal static void CreateInstance(string className, Action<ManagementObject> setProperties)
        {
            using (var wmiClass = new ManagementClass(NAMESPACE_PATH, className, null))
            using (var instance = wmiClass.CreateInstance())
            {
                setProperties(instance);
                instance.Put();
            }
            _Logger.Debug($"Created an instance of {NAMESPACE_PATH}:{className}");
        }

        /// <summary>The property of the class's first instance, or null when the class has none.</summary>
        internal static string GetValue(string className, string propertyName)
        {
            return WmiClass.Get(className, instance => instance[propertyName] as string, NAMESPACE_PATH).FirstOrDefault();
        }
    }

    #endregion
}
