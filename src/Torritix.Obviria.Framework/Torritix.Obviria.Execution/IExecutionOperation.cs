using System.Threading.Tasks;
using System;

namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Contract for launching an external executable and reporting how it ended. Start and
    /// StartAsync both yield an ExecutionStatus. CancelAsync returns nothing to await, so whether
    /// cancellation took effect has to be read from Status. The launch settings have no setters
    /// here, so implementing types must supply them.
    /// </summary>
    public interface IExecutionOperation
    {
        #region Properties:

        /// <summary>
        /// Path of the executable binary file
        /// </summary>
        string ExecutableBinaryPath { get; }

        /// <summary>
        /// Arguments required to be passed to the executable
        /// </summary>
        string Arguments { get; }

        /// <summary>
        /// Working directory of the executable process
        /// </summary>
        string WorkingDirectory { get; }

        /// <summary>
        /// is this window hidden
        /// </summary>
        bool HideWindow { get; }

        /// <summary>
        /// is the exec run as admin
        /// </summary>
        bool RunAsAdmin { get; }

        /// <summary>
        /// Status of the current operation
        /// </summary>
        ExecutionStatus Status { get; }

        /// <summary>
        /// Standard output information
        /// </summary>
        string StandardExecutionOutput { get; }

        /// <summary>
        /// Error output information
        /// </summary>
        string ErrorExecutionOutput { get; }

        /// <summary>
        /// The exit code thrown when executing the operation
        /// </summary>
        int ExitCode { get; }

        #endregion

        #region Methods:

        /// <summary>
        /// Starts the execution of the process and notifies after completion with the status information
        /// </summary>
        Task<ExecutionStatus> StartAsync();

        /// <summary>
        /// Starts the execution of the process synchronously with the ExecutionStatus of the process
        /// </summary>
        ExecutionStatus Start();

        /// <summary>
        /// Cancels the operation asynchronously
        /// </summary>
        void CancelAsync();

        /// <summary>
        /// Execution started event
        /// </summary>
        event EventHandler<ExecutionEventArgs> ExecutionStarted;
        #endregion
    }
}
