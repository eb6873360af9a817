/*
 * The UpdateOperation part holds static settings that every update operation shares (download
 * folder, logger, state monitor, ring version) and two small value types for progress stages.
 * PlatformUpdateEventsProvider publishes update status to WMI. Each public Update_ method gets a
 * WMI wrapper from the "WindowsManagement.Principal" factory pool, makes sure the Root\Torritix
 * namespace and its PlatformUpdateEvents child exist with a security descriptor applied, defines
 * the target class, and then writes one instance through the wrapper. For the penetration rate and
 * the noncompliance list, an instance that already exists causes the class to be deleted first.
 * Every exception in the public methods is caught and logged, so callers never see one.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.WindowsManagement;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using Torritix.Obviria.Storage;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Update.Operations
{
    internal abstract partial class UpdateOperation : Operation
    {

        /// <summary>
        /// Built once from the update service path and the downloads directory name.
        /// </summary>
        private static readonly string DefaultDownloadPath = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.DOWNLOADS_DIRECTORY);
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateOperation));
        private static readonly ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();

        public static string DEFAULT_RING_VERSION = "0";
        /// <summary>
        /// Mutable and static, so one value is shared by the whole process; it starts at
        /// DEFAULT_RING_VERSION, "0".
        /// </summary>
        public static string RingVersion = DEFAULT_RING_VERSION;

        private enum InstallStatusEnum
        {
            Success = 0,
            Failed
        }
        /// <summary>
        /// Yes is declared first and so has the value 0, and No has 1; an int 0 cast to this enum
        /// reads as Yes.
        /// </summary>
        private enum RebootRequiredEnum
        {
            Yes = 0,
            No
        }

        /// <summary>
        /// Pairs a progress stage with an integer weight; the private setters mean both values are
        /// fixed once the constructor runs.
        /// </summary>
        protected sealed class StageWeight
        {
            /// <param name="stage">Stage</param>
            /// <param name="weight">Weight</param>
            public StageWeight(ProgressStage stage, int weight)
            {
                Stage = stage;
                Weight = weight;
            }
            public ProgressStage Stage { get; private set; }
            public int Weight { get; private set; }
        }

        #region Inner classes

        /// <summary>
        /// Holds a stage progress value and a total as floats; both properties are get-only, so
        /// they never change after construction.
        /// </summary>
        private sealed class Completion
        {
            public float Stage { get; }
            public float Total { get; }

            public Completion(float stage, float total)
            {
                Stage = stage;
                Total = total;
            }
        }

        #endregion
    }

    #region Providers

    public class PlatformUpdateEventsProvider
    {
        #region Fileds

        /// <summary>
        /// The child namespace under WMI_NAMESPACE where the NonComplianceList, PenetrationRate and
        /// UpdateEvents classes are defined.
        /// </summary>
        private const string PLATFORM_UPDATE_EVENTS_WMI_PATH = @"Root\Torritix\PlatformUpdateEvents";
        /// <summary>
        /// __Class names a new class when it is assigned on an empty ManagementClass; __Namespace
        /// is the system class whose instances are namespaces.
        /// </summary>
        private const string WMI_CLASS_VALUE = "__Class";
        private const string NAMESPACE_VALUE = "__Namespace";
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatformUpdateEventsProvider));

        #endregion

        #region Needs for impersonate

        /// <summary>
        /// Converted into a binary descriptor by SetNamespaceSecurity and applied to both the
        /// parent namespace and the child namespace.
        /// </summary>
        private const string SECURITY_IDENTIFIER = "O:BAG:BAD:P(A;;0X6003F;;;BA)(A;;0X00013;;;LS)(A;;0X00013;;;NS)S:(AU;SAFA;0X6001F;;;WD)";
        private const string WMI_NAMESPACE = @"Root\Torritix";
        /// <summary>
        /// Appended to a namespace path to reach that namespace's __SystemSecurity class, whose
        /// SetSD method replaces the namespace security descriptor.
        /// </summary>
        private const string systemSecurityClass = ":__SystemSecurity";
        private const string setSDMethodName = "SetSD";
        private const string securityDescritorPropertyName = "SD";
        private const string setSDReturnValueName = "ReturnValue";

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code. The descriptor buffer
        /// is allocated by the system and freed in the finally block of SetNamespaceSecurity.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
            [In] string StringSecurityDescriptor, // Values: http://msdn.microsoft.com/en-us/library/aa379567(VS.85).aspx
            [In] uint StringSDRevision, //Value: MUST be SDDL_REVISION_1
            out System.IntPtr SecurityDescriptor,
            out int SecurityDescriptorSize);
        #endregion

        #region Methods

        /// <summary>
        /// The parent Torritix must be created before PlatformUpdateEvents, because the child is
        /// created inside it. Put defaults to create-or-update, so running this on every update
        /// call does not fail when the namespaces already exist. Any failure, including a failure
        /// while setting security, is logged and swallowed, so the caller goes on to define the
        /// class.
        /// </summary>
        private static void AddPlatformUpdateEventsWmiNamespace()
        {
            try
            {
                ManagementClass wmiClass = new ManagementClass("Root", NAMESPACE_VALUE, null);
                ManagementObject wmiNamespace = wmiClass.CreateInstance();
                wmiNamespace.Properties["Name"].Value = "Torritix";
                wmiNamespace.Put();

                ManagementClass platformUpdateEventsWmiClass = new ManagementClass(WMI_NAMESPACE, NAMESPACE_VALUE, null);
                ManagementObject platformUpdateEventsWmiNamespace = platformUpdateEventsWmiClass.CreateInstance();
                platformUpdateEventsWmiNamespace.Properties["Name"].Value = "PlatformUpdateEvents";
                platformUpdateEventsWmiNamespace.Put();

                // Security is applied to both namespaces again on every call, not only when they
                // are first created.
                SetNamespaceSecurity(WMI_NAMESPACE);
                SetNamespaceSecurity(PLATFORM_UPDATE_EVENTS_WMI_PATH);
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("Error while creating/updating PlatformUpdateEvents WMI namespace: {0}", ex));
            }
        }
        /// <summary>
        /// Defines a class whose only property, NCUpdateList, is the key, so the list string itself
        /// identifies the instance. Put saves the class definition under
        /// PLATFORM_UPDATE_EVENTS_WMI_PATH.
        /// </summary>
        private static void AddNonComplianceListWmiClass()
        {
             try
             {
                 ManagementClass wmiClass = new ManagementClass(PLATFORM_UPDATE_EVENTS_WMI_PATH, string.Empty, null);
                 wmiClass[WMI_CLASS_VALUE] = "NonComplianceList";
                 wmiClass.Properties.Add("NCUpdateList", CimType.String, false);
                 wmiClass.Properties["NCUpdateList"].Qualifiers.Add("Key", true);
                 wmiClass.Put();
             }
             catch (Exception ex)
             {
                 _Logger.Error(string.Format("Error occurred while creating/updating NonComplianceList wmi class: {0}", ex));
             }
        }
        /// <summary>
        /// Uses the same pattern as the noncompliance list: UpToDateRate is the sole key property,
        /// so the rate string identifies the instance.
        /// </summary>
        private static void AddPenetrationRateWmiClass()
        {
             try
             {
                 ManagementClass wmiClass = new ManagementClass(PLATFORM_UPDATE_EVENTS_WMI_PATH, string.Empty, null);
                 wmiClass[WMI_CLASS_VALUE] = "PenetrationRate";
                 wmiClass.Properties.Add("UpToDateRate", CimType.String, false);
                 wmiClass.Properties["UpToDateRate"].Qualifiers.Add("Key", true);
                 wmiClass.Put();
             }
             catch (Exception ex)
             {
                 _Logger.Error(string.Format("Error occurred while creating/updating PenetrationRate wmi class: {0}", ex));
             }
         }
         /// <summary>
         /// SWBReleaseID is the only key, so the release ID alone identifies an instance.
         /// EventType, ComponentType and ExecutionReturnCode are signed 32-bit data properties.
         /// </summary>
         private static void AddUpdateEventWmiClass()
         {
             try
             {
                 ManagementClass wmiClass = new ManagementClass(PLATFORM_UPDATE_EVENTS_WMI_PATH, string.Empty, null);
                 wmiClass[WMI_CLASS_VALUE] = "UpdateEvents";
                 wmiClass.Properties.Add("EventType", CimType.SInt32, false);
                 wmiClass.Properties.Add("ComponentType", CimType.SInt32, false);
                 wmiClass.Properties.Add("SWBReleaseID", CimType.String, false);
                 wmiClass.Properties["SWBReleaseID"].Qualifiers.Add("Key", true);
                 wmiClass.Properties.Add("ExecutionReturnCode", CimType.SInt32, false);
                 wmiClass.Put();
                 _Logger.Debug("Created/updated UpdateEvents wmi class");
             }
             catch (Exception ex)
             {
                 _Logger.Error(string.Format("Error occurred while creating/updating UpdateEvents wmi class: {0}", ex));
             }
         }

        /// <summary>
        /// Takes a full class path. Deleting a WMI class definition removes its instances as well;
        /// Put is then called on the same object. Failures are logged, not thrown.
        /// </summary>
        private static void ResetExistingWmiClass(string wmiClass)
        {
            try
            {
                using (ManagementClass wmiClassInstance = new ManagementClass(wmiClass))
                {
                    if (wmiClassInstance.GetInstances() != null)
                    {
                        wmiClassInstance.Delete();
                        wmiClassInstance.Put();
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("Error occurred while clearing the {0} wmi class: {1} ", wmiClass, ex));
            }
        }
        /// <summary>
        /// Runs in a fixed order: namespace, then class schema, then the instance written through
        /// IUpdateEvents. The factory is disposed at the end of the using block.
        /// </summary>
        public static void Update_UpdateEventsWmiClass(string updateReleaseId, int componentType, int eventType, int executionReturnCode)
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IUpdateEvents>(out var wmiUpdateEvents))
                {
                    AddPlatformUpdateEventsWmiNamespace();
                    AddUpdateEventWmiClass();
                    wmiUpdateEvents.CreateInstance(updateReleaseId, componentType, eventType, executionReturnCode);
                    _Logger.Debug("Created/updated UpdateEvents wmi class instance");
                }

            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("Error while creating/updating UpdateEvents WMI class: {0}", ex));
            }

        }
        public static void Update_PenetrationRateWmiClass(string penetrationRate)
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IPenetrationRate>(out var wmiPenetrationRate))
                {
                    AddPlatformUpdateEventsWmiNamespace();
                    // Clear and recreate the class if a penetration rate instance already exists
                    if (wmiPenetrationRate.Get() != null)
                    {
                        // Addresses the class on the local machine (\\.), so the old rate instance
                        // is removed before a new one is written.
                        ResetExistingWmiClass(@"\\.\root\torritix\PlatformUpdateEvents:PenetrationRate");
                    }
                    // Runs whether or not the reset happened, so the class definition exists
                    // before CreateInstance is called.
                    AddPenetrationRateWmiClass();
                    wmiPenetrationRate.CreateInstance(penetrationRate);
                    _Logger.Debug("Created/updated PenetrationRate wmi class");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("Error while creating/updating Penetration WMI class: {0}", ex));
            }

        }
        /// <summary>
        /// Follows the same sequence as the penetration rate: ensure the namespaces, reset the
        /// class if an instance exists, redefine the class, then write the new list.
        /// </summary>
        public static void Update_NonComplianceListWmiClass(string nonComplianceList)
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<INonComplianceList>(out var wmiNonComplianceList))
                {
                    AddPlatformUpdateEventsWmiNamespace();
                    // Clear and recreate the class if a noncompliance list instance already exists
                    if (wmiNonComplianceList.Get() != null)
                    {
                        ResetExistingWmiClass(@"\\.\root\torritix\PlatformUpdateEvents:NonComplianceList");
                    }
                    AddNonComplianceListWmiClass();
                    wmiNonComplianceList.CreateInstance(nonComplianceList);
                    _Logger.Debug("Created/updated NonComplianceList wmi class");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("Error while creating/updating NonCompliance WMI class: {0}", ex));
            }

        }

        #endregion

        #region Unmanaged method invocations

        /// <summary>
        /// Converts SECURITY_IDENTIFIER with revision 1 into a self-relative binary descriptor. It
        /// copies those unmanaged bytes into a managed array and passes them to SetSD on the
        /// namespace's __SystemSecurity class. The pointer held in status is freed in the outer
        /// finally block on every path, including the early return.
        /// </summary>
        private static void SetNamespaceSecurity(string wmiNamespaceName)
        {
            IntPtr status = IntPtr.Zero;
            try
            {
                ManagementPath namespacePath = new ManagementPath(wmiNamespaceName + systemSecurityClass);
                int secDescLength = 0;
                int lastError = 0;

                // Uses a null context, a 25-second timeout, and amended qualifiers enabled.
                ObjectGetOptions options = new ObjectGetOptions(null, TimeSpan.FromSeconds(25), true);
                using (ManagementClass wmiSystemSecurity = new ManagementClass(namespacePath, options))
                {
                    bool secDescStatus = ConvertStringSecurityDescriptorToSecurityDescriptor(SECURITY_IDENTIFIER,
                        1, //Revision: MUST be 1
                        out status, //Resulting Security Descriptor
                        out secDescLength //Size of the resulting Descriptor
                        );
                    if (!secDescStatus)
                    {
                        lastError = Marshal.GetLastWin32Error();
                        _Logger.Error(string.Format("ConvertStringSecurityDescriptorToSecurityDescriptor API Error: {0}", lastError));
                    }

                    try
                    {
                        // Copy descriptor to byte array
                        byte[] securityDescriptor = new byte[secDescLength];
                        Marshal.Copy(status, securityDescriptor, 0, secDescLength);

                        // Set namespace security
                        ManagementBaseObject inputParameters = wmiSystemSecurity.GetMethodParameters(setSDMethodName);
                        inputParameters[securityDescritorPropertyName] = securityDescriptor;
                        ManagementBaseObject outputParameters = wmiSystemSecurity.InvokeMethod(setSDMethodName, inputParameters, null);
                        // SetSD reports its result as an unsigned ReturnValue, where 0 means
                        // success; any other value is only logged.
                        if ((uint)outputParameters[setSDReturnValueName] != 0)
                        {
                            _Logger.Error("SetNamespaceSecurity error, SetSD returns: " + outputParameters[setSDReturnValueName]);
                        }
                        _Logger.Debug("New string security descriptor has been set");
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("SetNamespaceSecurity error", ex);
                        return;
                    }
                    finally { wmiSystemSecurity.Dispose(); }
                }
            }
            finally
            {
                if (status != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(status);
                    // The pointer is cleared after it is freed so it cannot be freed twice.
                    status = IntPtr.Zero;
                }
            }
        }

        #endregion
    }
    #endregion
}
