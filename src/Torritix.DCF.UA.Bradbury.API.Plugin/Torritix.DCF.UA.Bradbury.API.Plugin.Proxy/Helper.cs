/*
 * Turns an exception thrown during an operation into the error details of that operation's
 * progress event arguments. HandleException picks a message and a recoverable flag by exception
 * type, and for the busy and blocked cases it asks for the request's current progress. It then
 * passes everything to setErrorInfo. setErrorInfo fills a fresh ErrorInfo and marks the response
 * final, unless the client already asked to cancel; in that case it only marks the response final
 * and logs.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.DCF.UA.Bradbury.API.Models;
using ApplicationInfo = Torritix.DCF.UA.Bradbury.API.Models.ApplicationInfo;
using OperationProgressChangedEventArgs = Torritix.DCF.UA.Bradbury.API.Models.OperationProgressChangedEventArgs;
using System;
using System.Threading.Tasks;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public class Helper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Helper));

        /// <summary>
        /// Cases are tried in order and the first matching type wins. A null exception matches none
        /// of the typed cases, so it ends in default with the given message, which may then be
        /// null.
        /// </summary>
        public static void HandleException(ServiceStateMonitor _monitor, string method, OperationProgressChangedEventArgs progressChangedEventArgs, string clientRequestID, ApplicationInfo appInfo, Exception exception, string message = null)
        {
            switch (exception)
            {
                // Both cancellation kinds are reported as recoverable; only TaskCanceledException
                // also sets IsCancelled.
                case UpdateOperationCancellationException _:
                    setErrorInfo(method, progressChangedEventArgs, appInfo, exception, "The request was cancelled.", true);
                    break;
                case TaskCanceledException taskCanceledException:
                    progressChangedEventArgs.IsCancelled = true;
                    setErrorInfo(method, progressChangedEventArgs, appInfo, taskCanceledException, "The request was cancelled.", true);
                    _Logger.Info($"A task was cancelled. User Initiated Cancellation = {progressChangedEventArgs.IsCancellationRequested}");
                    break;
                case AggregateException aggregateException:
                    // Only the first inner exception is examined, and the caller's message
                    // argument is not passed on.
                    HandleException(_monitor, method, progressChangedEventArgs, clientRequestID, appInfo, aggregateException.InnerException);
                    break;
                case ServiceBusyException serviceBusyEx:
                    // Adds the current monitor state and the progress of the request identified by
                    // clientRequestID to the busy message.
                    string inProgressDetails = BradburyOperations.GetProgress(clientRequestID, progressChangedEventArgs);
                    var serviceBusyMessage = $"{Constants.ServiceBusyMessage} \r\nCurrentServiceState: {_monitor.CurrentServiceState} \r\nOperationProgressDetails -> {inProgressDetails} \r\n";
                    setErrorInfo(method, progressChangedEventArgs, appInfo, serviceBusyEx, serviceBusyMessage);
                    break;
                case ServiceBlockedException _:
                    string inProgress = BradburyOperations.GetProgress(clientRequestID, progressChangedEventArgs);
                    // The blocked case is narrowed by the monitor's current state. A self update
                    // or a chained update is reported as its own exception type, so ErrorInfo.Code
                    // names that type instead of ServiceBlockedException.
                    if (ServiceStateMonitor.IsSelfUpdate(_monitor.CurrentServiceState))
                    {
                        var _selfUpdateEx = new SelfUpdateException($"{Constants.SelfUpdateMessage} \r\nCurrentServiceState: {_monitor.CurrentServiceState} \r\nOperationProgressDetails -> {inProgress} \r\n");
                        setErrorInfo(method, progressChangedEventArgs, appInfo, _selfUpdateEx, _selfUpdateEx.Message);
                    }
                    else if (ServiceStateMonitor.IsChainedUpdate(_monitor.CurrentServiceState))
                    {
                        var _chainedUpdateEx = new ChainedUpdateException($"{Constants.ChainedUpdateMessage} \r\nCurrentServiceState: {_monitor.CurrentServiceState} \r\nOperationProgressDetails -> {inProgress} \r\n");
                        setErrorInfo(method, progressChangedEventArgs, appInfo, _chainedUpdateEx, _chainedUpdateEx.Message);
                    }
                    else
                    {
                        // The general blocked message names the application from appInfo instead
                        // of giving the progress details.
                        var serviceBlockedEx = new ServiceBlockedException($"{Constants.ServiceBlockedMessage} CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                        setErrorInfo(method, progressChangedEventArgs, appInfo, serviceBlockedEx, serviceBlockedEx.Message);
                    }
                    break;
                case RebootPendingException rebootEx:
                    setErrorInfo(method, progressChangedEventArgs, appInfo, rebootEx, rebootEx.Message);
                    break;
                case ServiceDisabledException disabledEx:
                    setErrorInfo(method, progressChangedEventArgs, appInfo, disabledEx, Constants.ServiceDisabledMessage);
                    break;
                default:
                    setErrorInfo(method, progressChangedEventArgs, appInfo, exception, message ?? exception?.Message);
                    break;
            }
        }

        /// <summary>
        /// appInfo must not be null, because its Name and Version are logged on both paths.
        /// </summary>
        public static void setErrorInfo(string operationName, OperationProgressChangedEventArgs operationProgressChangedEventArgs, ApplicationInfo appInfo, Exception ex, string message, bool isRecoverable = false)
        {
            // A cancel the client has already requested takes precedence: no ErrorInfo is written,
            // and the event is logged at Info rather than Error.
            if (operationProgressChangedEventArgs.IsCancellationRequested)
            {
                operationProgressChangedEventArgs.IsFinalResponse = true;
                _Logger.Info(string.Format("Operation Name = {0}, Owner = {1}, Version = {2}, Code = {3}, Message = {4}", operationName, appInfo.Name, appInfo.Version, ex?.GetType(), message));
            }
            else
            {
                // Any earlier ErrorInfo is replaced. Code is the exception's full type name, for
                // example System.Threading.Tasks.TaskCanceledException, or null when ex is null.
                operationProgressChangedEventArgs.ErrorInfo = new ErrorInfo();
                string exceptionType = ex?.GetType().ToString();
                operationProgressChangedEventArgs.ErrorInfo.Code = exceptionType;
                operationProgressChangedEventArgs.ErrorInfo.Message = message;
                operationProgressChangedEventArgs.ErrorInfo.IsRecoverable = isRecoverable;
                operationProgressChangedEventArgs.IsFinalResponse = true;
                _Logger.Error(string.Format("Operation Name = {0}, Owner = {1}, Version = {2}, Code = {3}, Message = {4}", operationName, appInfo.Name, appInfo.Version, ex?.GetType(), message), ex);
            }
        }
    }
}
