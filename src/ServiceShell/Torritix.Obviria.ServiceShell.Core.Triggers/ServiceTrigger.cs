/*
 * Shared logic for services started by triggers: it reads a service's start type and status to
 * decide whether a start is needed, and it reads and rewrites the service's trigger configuration.
 * The public Activate checks the registry Start value, then handles each controller status; it
 * calls the subclass Activate only when the service is stopped. Subclasses build one
 * SERVICE_TRIGGER in unmanaged memory and pass it to Change. Change uses Query to fetch the
 * current triggers, drops those equal to the new one, appends the new one on Update, and writes
 * the resulting list back. Open returns the named pipe implementation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceProcess;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using TimeoutException = System.ServiceProcess.TimeoutException;

namespace Torritix.Obviria.ServiceShell.Core.Triggers
{
    /// <summary>
    /// Allow a service to be activated based of service triggers
    /// </summary>
    abstract class ServiceTrigger : IServiceTrigger
    {
        /// <summary>
        /// Determines how to modify a service trigger
        /// </summary>
        protected enum ChangeAction
        {
            /// <summary>
            /// The default undefined value
            /// </summary>
            Undefined,

            /// <summary>
            /// Specifies to update a service trigger
            /// </summary>
            Update,

            /// <summary>
            /// Specifies to delete a service trigger
            /// </summary>
            Remove
        }

        /// <summary>
        /// <para>Updates a service activation trigger.</para>
        /// </summary>
        public abstract bool Update(string serviceName);

        /// <summary>
        /// <para>Removes a service activation trigger.</para>
        /// </summary>
        public abstract bool Remove(string serviceName);

        /// <summary>
        /// <para>Activates a service async with a given timeout.</para>
        /// </summary>
        /// <returns>
        /// <para>True if service is successfully activated otherwise false.</para>
        /// </returns>
        public abstract bool Activate(ServiceController serviceController, TimeSpan timeout);

        /// <summary>
        /// <para>Activates a service.</para>
        /// </summary>
        /// <returns>
        /// <para>True if service is successfully activated otherwise false.</para>
        /// </returns>
        public ActivateResult Activate(string serviceName, TimeSpan timeout)
        {
            // Each wait below calls Next() on this object for its timeout. The StopPending path
            // calls it twice: once for the stop wait and once for the start.
            MultiPartTimeout multiPartTimeout = new MultiPartTimeout(timeout);
            using (ServiceController serviceController = new ServiceController(serviceName))
            {
                // The Start DWORD under the service's registry key decides what happens next. Any
                // result that is not an int is reported as ServiceNotInstalled, and value 4
                // (Disabled) as ServiceDisabled; every other start type goes on to the status
                // check.
                object startType = Registry.GetValue($@"HKLM\SYSTEM\CurrentControlSet\Services\{serviceName}\Start");
                if (startType is int)
                {
                    int startTTypeDword = (int)startType;
                    if (startTTypeDword == (int)ServiceStartup.Disabled)
                    {
                        return ActivateResult.ServiceDisabled;
                    }
                }
                else
                {
                    return ActivateResult.ServiceNotInstalled;
                }
                try
                {
                    // Paused services, and services pending a pause or continue, are not started
                    // and yield Failed. StopPending waits for Stopped and then falls through to
                    // the start. StartPending waits for Running and then falls through to
                    // Succeeded. A wait that times out throws TimeoutException, which is caught
                    // below as Failed.
                    switch (serviceController.Status)
                    {
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            return ActivateResult.Failed;
                        case ServiceControllerStatus.StopPending:
                            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, multiPartTimeout.Next());
                            goto case ServiceControllerStatus.Stopped;
                        case ServiceControllerStatus.Stopped:
                            // Only a stopped service reaches the subclass Activate, whose bool
                            // becomes Succeeded or Failed.
                            return Activate(serviceController, multiPartTimeout.Next()) ? ActivateResult.Succeeded : ActivateResult.Failed;
                        case ServiceControllerStatus.StartPending:
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, multiPartTimeout.Next());
                            goto case ServiceControllerStatus.Running;
                        case ServiceControllerStatus.Running:
                            return ActivateResult.Succeeded;
                        default:
                            // Any other status value is not caught here and propagates to the
                            // caller.
                            throw new ArgumentOutOfRangeException("status");
                    }
                }
                catch (TimeoutException)
                {
                    return ActivateResult.Failed;
                }
            }
        }

        /// <summary>
        /// Returns the service's current trigger configuration, or null when there is nothing to
        /// read or the query fails. It uses a two-call pattern: the first QueryServiceConfig2
        /// passes no buffer only to learn bytesNeeded, and the second fills a buffer of that size.
        /// </summary>
        protected HGlobalStructure<SERVICE_TRIGGER_INFO> Query(ServiceController serviceController)
        {
            try
            {
                IntPtr serviceHandle = serviceController.ServiceHandle.DangerousGetHandle();
                NativeResult result = new NativeResult(AdvAPI.QueryServiceConfig2(serviceHandle, AdvAPI.SERVICE_CONFIG_TRIGGER_INFO, IntPtr.Zero, 0, out uint bytesNeeded));
                // Only the insufficient-buffer failure shows that trigger data exists to fetch;
                // any other outcome of the first call falls through to null.
                if (result.IsFailed && result.ErrorCode == (uint)WinError.ERROR_INSUFFICIENT_BUFFER)
                {
                    using (HGlobalBuffer triggerInfoUnmanaged = new HGlobalBuffer((int)bytesNeeded))
                    {
                        result = new NativeResult(AdvAPI.QueryServiceConfig2(serviceHandle, AdvAPI.SERVICE_CONFIG_TRIGGER_INFO, triggerInfoUnmanaged, bytesNeeded, out _));
                        if (result.IsSucceeded)
                        {
                            return new HGlobalStructure<SERVICE_TRIGGER_INFO>(triggerInfoUnmanaged);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
            {
                // These two exception types, from ServiceHandle or the native call, are reported
                // as null, the same as having no triggers; Change then treats the current list as
                // empty.
                return null;
            }
        }

        /// <summary>
        /// Rewrites the service's trigger list so it holds every existing trigger that does not
        /// match matchTriggerUnmanaged, plus matchTrigger itself when changeAction is Update. For
        /// example, take existing triggers A (another type) and B (same type, action, subtype and
        /// pipe name as the match). Update writes [A, match] and Remove writes [A]. Undefined
        /// behaves like Remove.
        /// </summary>
        protected bool Change(ServiceController serviceController, HGlobalStructure<SERVICE_TRIGGER> matchTriggerUnmanaged, ChangeAction changeAction)
        {
            SERVICE_TRIGGER matchTrigger = matchTriggerUnmanaged.AsStructure();
            // Trigger subtypes are GUIDs, so 16 bytes are read from each subtype pointer and
            // compared byte by byte.
            using (HGlobalBuffer matchTriggerType = new HGlobalBuffer(matchTrigger.pTriggerSubtype, 16, false))
            {
                byte[] matchTriggerTypeAsBytes = matchTriggerType.AsArray();
                using (HGlobalStructureArray<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM> matchDataItemsUnmanaged = new HGlobalStructureArray<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM>(matchTrigger.pDataItems, (int)matchTrigger.cDataItems, false))
                {
                    SERVICE_TRIGGER_SPECIFIC_DATA_ITEM[] matchDataItems = matchDataItemsUnmanaged.AsArray();
                    // Query returns null when it finds nothing. That leaves changedServiceTriggers
                    // empty, so only the match (on Update) is written.
                    using (HGlobalStructure<SERVICE_TRIGGER_INFO> serviceTriggerConfigUnmanaged = Query(serviceController))
                    {
                        List<SERVICE_TRIGGER> changedServiceTriggers = new List<SERVICE_TRIGGER>();
                        if (serviceTriggerConfigUnmanaged != null)
                        {
                            SERVICE_TRIGGER_INFO serviceTriggerConfig = serviceTriggerConfigUnmanaged.AsStructure();
                            using (HGlobalStructureArray<SERVICE_TRIGGER> serviceTriggersUnmanaged = new HGlobalStructureArray<SERVICE_TRIGGER>(serviceTriggerConfig.pTriggers, (int)serviceTriggerConfig.cTriggers, false))
                            {
                                foreach (SERVICE_TRIGGER serviceTrigger in serviceTriggersUnmanaged.AsArray())
                                {
                                    bool modified = false;
                                    using (HGlobalBuffer triggerType = new HGlobalBuffer(serviceTrigger.pTriggerSubtype, 16, false))
                                    {
                                        byte[] triggerTypeAsBytes = triggerType.AsArray();

                                        // A trigger is a candidate only when its trigger type,
                                        // action, subtype bytes and data item count all equal the
                                        // match's. The equal count also keeps matchDataItems[loop]
                                        // inside its array below.
                                        if (serviceTrigger.dwTriggerType == matchTrigger.dwTriggerType &&
                                            serviceTrigger.dwAction == matchTrigger.dwAction &&
                                            triggerTypeAsBytes.SequenceEqual(matchTriggerTypeAsBytes) &&
                                            serviceTrigger.cDataItems == matchTrigger.cDataItems)
                                        {
                                            using (HGlobalStructureArray<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM> triggerDataItemsUnmanaged = new HGlobalStructureArray<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM>(serviceTrigger.pDataItems, (int)serviceTrigger.cDataItems, false))
                                            {
                                                SERVICE_TRIGGER_SPECIFIC_DATA_ITEM[] triggerDataItems = triggerDataItemsUnmanaged.AsArray();
                                                // Data items are compared pairwise by position,
                                                // using the raw bytes of each pData over its cbData
                                                // length. A single equal pair is enough to mark the
                                                // trigger as matching; with one pipe-name item, this
                                                // means the pipe names are equal.
                                                for (int loop = 0; loop < triggerDataItems.Length; loop++)
                                                {
                                                    SERVICE_TRIGGER_SPECIFIC_DATA_ITEM triggerDataItem = triggerDataItems[loop];
                                                    using (HGlobalBuffer dataItem = new HGlobalBuffer(triggerDataItem.pData, (int)triggerDataItem.cbData, false))
                                                    {
                                                        byte[] dataItemAsBytes = dataItem.AsArray();
                                                        SERVICE_TRIGGER_SPECIFIC_DATA_ITEM matchDataItem = matchDataItems[loop];
                                                        using (HGlobalBuffer matchDataItemUnmanaged = new HGlobalBuffer(matchDataItem.pData, (int)matchDataItem.cbData, false))
                                                        {
                                                            byte[] matchDataItemAsBytes = matchDataItemUnmanaged.AsArray();
                                                            if (dataItemAsBytes.SequenceEqual(matchDataItemAsBytes))
                                                            {
                                                                modified = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Non-matching triggers are kept as they are. Matching ones
                                    // are dropped, which also removes any duplicates of the match.
                                    if (!modified)
                                    {
                                        changedServiceTriggers.Add(serviceTrigger);
                                    }
                                }
                            }
                        }
                        // Appending after the filter means Update never leaves two copies of the
                        // same trigger.
                        if (changeAction == ChangeAction.Update)
                        {
                            changedServiceTriggers.Add(matchTrigger);
                        }
                        // The whole list is written back, not only the change. When the list is
                        // empty, cTriggers is 0, and ChangeServiceConfig2 with zero triggers
                        // removes all of the service's triggers.
                        using (HGlobalStructureArray<SERVICE_TRIGGER> changedServiceTriggersUnmanaged = new HGlobalStructureArray<SERVICE_TRIGGER>(changedServiceTriggers.ToArray()))
                        {
                            SERVICE_TRIGGER_INFO serviceTriggerInfoConfig = new SERVICE_TRIGGER_INFO()
                            {
                                cTriggers = (uint)changedServiceTriggers.Count,
                                pTriggers = changedServiceTriggersUnmanaged,
                                pReserved = IntPtr.Zero
                            };

                            using (HGlobalStructure<SERVICE_TRIGGER_INFO> serviceTriggerInfoConfigUnmanaged = new HGlobalStructure<SERVICE_TRIGGER_INFO>(ref serviceTriggerInfoConfig))
                            {
                                try
                                {
                                    return AdvAPI.ChangeServiceConfig2(serviceController.ServiceHandle.DangerousGetHandle(), AdvAPI.SERVICE_CONFIG_TRIGGER_INFO, serviceTriggerInfoConfigUnmanaged);
                                }
                                catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
                                {
                                    // These exceptions, from ServiceHandle or the native call, are
                                    // reported as false, the same as a failed native call.
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Factory that returns the named pipe implementation behind the interface, whose public
        /// Activate takes a service name.
        /// </summary>
        public static IServiceTrigger Open()
        {
            return new NamedPipeServiceTrigger();
        }
    }
}
