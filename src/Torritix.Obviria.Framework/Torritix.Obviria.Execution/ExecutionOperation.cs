using System.ComponentModel;
using System.Threading.Tasks;
using System.Diagnostics;
using System;
using System.Text;

namespace Torritix.Obviria.Execution
{
    public sealed class ExecutionEventArgs : EventArgs
    {
        public Process ExecutionProcess { get; set; }
        public ExecutionEventArgs(Process process)
        {
            ExecutionProcess = process;
        }
    }

    sealed class ExecutionOperation : IExecutionOperation
    {
        private const string RUN_AS_ADMIN = "runas";
        private const int ERROR_CANCELLED = 1223;
        private const int EXECUTION_TIMEOUT = -1;
        private const int BIOS_EXECUTION_TIMEOUT = 1200000; //20 mins timeout for bios

        private Process _process;
        private ExecutionStatus _status;
        private event EventHandler<ExecutionEventArgs> ExecutionStarted;

        event EventHandler<ExecutionEventArgs> IExecutionOperation.ExecutionStarted {
            add{ExecutionStarted+=value;}
            remove{ExecutionStarted-=value;}
        }

        private object _opLock = new object();
        private object _statusLock = new object();

        private StringBuilder _standardOutput = new StringBuilder();
        private StringBuilder _standardErrorOutput = new StringBuilder();
        private int _exitCode = -1;

        /// <summary>
        /// ExecutableFilePath
        /// </summary>
        public string ExecutableBinaryPath { get; private set; }

        /// <summary>
        /// Arguments
        /// </summary>
        public string Arguments { get; private set; }

        /// <summary>
        /// Working directory of the executable binary path
        /// </summary>
        public string WorkingDirectory { get; private set; }

        /// <summary>
        /// Gets the status of the current operation
        /// </summary>
        public ExecutionStatus Status
        {
            get
            {
                return _status;
            }
            private set
            {
                lock (_statusLock)
                {
                    _status = value;
                }
            }
        }

        /// <summary>
        /// Whether to hide the progress window of the process or not
        /// </summary>
        public bool HideWindow { get; private set; }

        /// <summary>
        /// Whether to run the process with administration privileges or not
        /// </summary>
        public bool RunAsAdmin { get; private set; }

        /// <summary>
        /// Whether to capture the execution output, error information or not
        /// </summary>
        public bool IgnoreOutput { get; private set; }

        /// <summary>
        /// Output information produced when executing the process
        /// </summary>
        public string StandardExecutionOutput { get { return _standardOutput.ToString(); } }

        /// <summary>
        /// Output error information produced when executing the process
        /// </summary>
        public string ErrorExecutionOutput { get { return _standardErrorOutput.ToString(); } }

        /// <summary>
        /// The excution exit code 
        /// </summary>
        public int ExitCode { get { return _exitCode; } }

        /// <summary>
        /// The execution timeout
        /// </summary>
        public int ExecutionTimeout {get; private set;}

        /// <summary>
        /// .CTOR
        /// </summary>
        /// <param name="executableFilePath">Full file path</param>
        /// <param name="arguments">Parameters to the executable file</param>
        /// <param name="hideWindow">Whether to hide the window of the process being executed or not</param>
        /// <param name="runAsAdmin">Whether to run the process with admin privilege or not</param>
        public ExecutionOperation(string executableFilePath, string arguments, 
            bool hideWindow = false, bool runAsAdmin = false, string workingDirectory = null,
            bool ignoreOutput = false, bool isBios = false, int timeout = EXECUTION_TIMEOUT)
        {
            Initialize(executableFilePath, arguments, hideWindow, runAsAdmin, workingDirectory, ignoreOutput,
                        isBios, timeout);
        }

        /// <summary>
        /// Initialize()
        /// </summary>
        private void Initialize(string executableFilePath, string arguments, 
                bool hideWindow, bool runAsAdmin, string workingDirectory, bool ignoreOutput,
                bool isBios, int timeout)
        {
            ExecutableBinaryPath = executableFilePath;
            Arguments = (arguments == null) ? string.Empty : arguments;
            HideWindow = hideWindow;
            RunAsAdmin = runAsAdmin;
            WorkingDirectory = (workingDirectory != null) ? workingDirectory : string.Empty;
            IgnoreOutput = ignoreOutput;

            //timeout value determined from command line or set based on the binary type, bios or non-bios
            ExecutionTimeout = (isBios) ? BIOS_EXECUTION_TIMEOUT : timeout;

            ValidateArguments();
            Status = ExecutionStatus.Waiting;
        }

        /// <summary>
        /// ValidateArguments
        /// </summary>
        private void ValidateArguments()
        {
            if (string.IsNullOrEmpty(ExecutableBinaryPath))
            {
                Trace.WriteLine("Null or empty file path, EXEC-OP-01");
                throw new ArgumentNullException("Null or empty file path, EXEC-OP-01");
            }
        }

        /// <summary>
        /// Applies the start parameters of the process
        /// </summary>
        private void ApplyStartInfo()
        {
            if (_process == null) return;

            _process.StartInfo.FileName = ExecutableBinaryPath;
            _process.StartInfo.Arguments = Arguments;
            _process.StartInfo.WorkingDirectory = WorkingDirectory;
            Arguments = null;

            if (HideWindow)
            {
                _process.StartInfo.UseShellExecute = false; //set this false cause we are hiding the window
                _process.StartInfo.CreateNoWindow = true;

                if (!IgnoreOutput)
                {
                    //Redirect the output stream of the child process.
                    _process.StartInfo.RedirectStandardOutput = true;
                    _process.StartInfo.RedirectStandardError = true;
                    _process.OutputDataReceived += new DataReceivedEventHandler(_process_OutputDataReceived);
                    _process.ErrorDataReceived += new DataReceivedEventHandler(_process_ErrorDataReceived);
                }
            }
            else //do not hide window
            {
                _process.StartInfo.UseShellExecute = true;
                _process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            }

            if (RunAsAdmin) _process.StartInfo.Verb = RUN_AS_ADMIN;
        }

        private void _process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            _standardErrorOutput.AppendLine(e.Data);
        }

        private void _process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            _standardOutput.AppendLine(e.Data);
        }

        /// <summary>
        /// Starts the process
        /// </summary>
        private ExecutionStatus StartProcess()
        {
            try
            {
                _process = new Process();
                ApplyStartInfo();
                bool success;
                lock (_opLock)
                {
                    if (Status != ExecutionStatus.Executing) return Status;
                    success = _process.Start();
                }
                if (ExecutionStarted!=null)
                    ExecutionStarted(this, new ExecutionEventArgs(_process));
                if (success)
                {
                    if (HideWindow && !IgnoreOutput)
                    {
                        //asynchronous reading standard output and error stream of the process
                        _process.BeginOutputReadLine();
                        _process.BeginErrorReadLine();
                    }

                    if (!_process.WaitForExit(ExecutionTimeout))
                    {
                        _process.Kill();
                        Status = ExecutionStatus.Failed;
                        Trace.WriteLine(string.Format("Process timeout after {0} milliseconds", ExecutionTimeout));
                    }
                    
                    _exitCode = _process.ExitCode;
                    if (Status == ExecutionStatus.Executing)
                        Status = ExecutionStatus.Completed;
                }
                else
                {
                    Trace.WriteLine("No process is started");
                    Status = ExecutionStatus.Failed;
                }
            }
            catch(Exception exp)
            {
                var win32exp = exp as Win32Exception;
                if ((win32exp != null) && (win32exp.NativeErrorCode == ERROR_CANCELLED))
                {
                    Status = ExecutionStatus.Canceled;
                }
                else
                {
                    Status = ExecutionStatus.Failed;
                }
            }

            try
            {
                if (HideWindow && !IgnoreOutput)
                {
                    _process.CancelOutputRead();
                    _process.CancelErrorRead();
                }
                _process.Close();
            }
            catch (Exception)
            {
                
            }
            return Status;
        }

        /// <summary>
        /// Forceful termination of the process execution
        /// </summary>
        private void ForceTerminateProcess()
        {
            if (Status == ExecutionStatus.Executing)
            {
                Status = ExecutionStatus.Canceled;

                try
                {
                    if (_process != null) _process.Kill();
                }
                    // if the previous call does not find a valid running process, it throws a InvalidOperationException
                catch (Exception exp)
                {
                    if (exp is InvalidOperationException)
                    {
                        Status = ExecutionStatus.Canceled;
                    }
                    else
                    {
                        Status = ExecutionStatus.Failed;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the execution of the process with the given parameters
        /// </summary>
        public Task<ExecutionStatus> StartAsync()
        {
            lock (_opLock)
            {
                if (Status == ExecutionStatus.Waiting)
                {
                    Status = ExecutionStatus.Executing;
                    return Task<ExecutionStatus>.Factory.StartNew(StartProcess);
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the execution of the process with the given parameters
        /// </summary>
        public ExecutionStatus Start()
        {
            if (Status == ExecutionStatus.Waiting)
            {
                Status = ExecutionStatus.Executing;
                return StartProcess();
            }
            else
            {
                throw new InvalidOperationException("Cannot start the operation not in " + ExecutionStatus.Waiting.ToString() + " status");
            }
        }

        /// <summary>
        /// Mechanism to cancel the execution of the process in the background
        /// </summary>
        public void CancelAsync()
        {
            lock (_opLock)
            {
                ForceTerminateProcess();
            }
        }
    }
}
