/*
 * Registers a service trigger that starts the service when a client connects to a fixed local
 * named pipe, and fires that trigger on demand. Update and Remove build the unmanaged trigger
 * description and pass it to the base Change, which rewrites the service's whole trigger list.
 * Activate makes a brief client connection to the pipe while a background task waits for the
 * Running status.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;

namespace Torritix.Obviria.ServiceShell.Core.Triggers
{
    /// <summary>
    /// <para>Activates a service with a named pipe.</para>
    /// </summary>
    sealed class NamedPipeServiceTrigger : ServiceTrigger
    {
        /// <summary>
        /// The same name goes into the registered trigger data and into the client connection in
        /// Activate; if the two differ, connecting will not start the service.
        /// </summary>
        private const string PIPE_NAME = "EEF093F8-C831-45A3-A4C8-4ACAD6B38243";

        /// <summary>
        /// <para>Updates the named pipe service activation trigger.</para>
        /// </summary>
        public override bool Update(string serviceName)
        {
            return Change(serviceName, ChangeAction.Update);
        }

        /// <summary>
        /// <para>Removes the named pipe service activation trigger.</para>
        /// </summary>
        public override bool Remove(string serviceName)
        {
            return Change(serviceName, ChangeAction.Remove);
        }

        public override bool Activate(ServiceController serviceController, TimeSpan timeout)
        {
            ManualResetEvent statusReady = new ManualResetEvent(false);
            using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out))
            {
                // The wait runs on its own task so it is already watching when the connection
                // below fires the trigger. A timeout is swallowed so the event is still set.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException) {}
                    statusReady.Set();
                }, TaskCreationOptions.LongRunning);
                try
                {
                    // The connection attempt itself fires the trigger and nothing is written. A
                    // failed connect (IOException, or a timeout after 1 ms) is ignored because the
                    // service may not be listening yet.
                    namedPipeClientStream.Connect(1);
                }
                catch (IOException) {}
                catch (System.TimeoutException) {}
            }

            statusReady.WaitOne();

            // This is read only after the background wait has ended, so a wait that timed out
            // yields false.
            return serviceController.Status == ServiceControllerStatus.Running;
        }

        private bool Change(string serviceName, ChangeAction changeAction)
        {
            using (ServiceController serviceController = new ServiceController(serviceName))
            {
                using (HGlobalString pipeName = new HGlobalString(PIPE_NAME))
                {
                    // One string data item holds PIPE_NAME. Combined below with the named pipe
                    // subtype GUID bytes and the ACTIVE action, it forms the trigger that the base
                    // Change matches against and writes.
                    SERVICE_TRIGGER_SPECIFIC_DATA_ITEM serviceTriggerSpecificDataItem = new SERVICE_TRIGGER_SPECIFIC_DATA_ITEM
                    {
                        dwDataType = SERVICE_TRIGGER_SPECIFIC_DATA_ITEM.DataType.String,
                        cbData = (uint) pipeName.Size,
                        pData =  pipeName
                    };
                    using (HGlobalStructure<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM> triggerSpecificDataItemUnmanaged = new HGlobalStructure<SERVICE_TRIGGER_SPECIFIC_DATA_ITEM>(ref serviceTriggerSpecificDataItem))
                    {
                        using (HGlobalBuffer triggerTypeUnmanaged = new HGlobalBuffer(NAMED_PIPE_EVENT_GUID.ToByteArray()))
                        {
                            SERVICE_TRIGGER serviceTrigger = new SERVICE_TRIGGER
                            {
                                dwTriggerType = SERVICE_TRIGGER.TriggerType.Named_Pipe_Event,
                                dwAction = SERVICE_TRIGGER.AggregateType.ACTIVE,
                                pTriggerSubtype = triggerTypeUnmanaged,
                                cDataItems = 1,
                                pDataItems = triggerSpecificDataItemUnmanaged
                            };
                            using (HGlobalStructure<SERVICE_TRIGGER> matchTriggerUnmanaged = new HGlobalStructure<SERVICE_TRIGGER>(ref serviceTrigger))
                            {
                                // The nested usings keep every buffer alive until the base Change
                                // returns, and free them afterwards.
                                return Change(serviceController, matchTriggerUnmanaged, changeAction);
                            }
                        }
                    }
                }
            }
        }
    }
}
