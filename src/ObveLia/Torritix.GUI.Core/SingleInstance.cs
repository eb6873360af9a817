using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Torritix.GUI.Core.Events;

namespace Torritix.GUI.Core
{
    /// <summary>The outcome of starting the application.</summary>
    public enum StartupResult
    {
        Succeeded,
        Failed,
        HelpLoaded,
        AlreadyRunning
    }

    /// <summary>
    /// Keeps one instance of the client per user session. The first instance owns a named mutex and listens on a
    /// named pipe; a later instance sends its command line to the first one (ProcessArguments there) and stops.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private static readonly string _Name = "Torritix.RALTARIO." + Environment.UserName;
        private readonly Mutex _mutex;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private bool _disposed;

        public SingleInstance()
        {
            bool createdNew;
            _mutex = new Mutex(true, _Name, out createdNew);
            IsFirstInstance = createdNew;
            if (IsFirstInstance)
            {
                new Thread(Listen) { IsBackground = true, Name = "SingleInstance" }.Start();
            }
        }

        /// <summary>Raised in the first instance to let it refuse a command line (set Cancel).</summary>
        public event EventHandler<SingleInstanceEventArgs> ValidateArguments;

        /// <summary>Raised in the first instance with the command line a later instance passed on.</summary>
        public event EventHandler<SingleInstanceEventArgs> ProcessArguments;

        public bool IsFirstInstance { get; }

        /// <summary>The process name of the command line client.</summary>
        private const string CLI_PROCESS_NAME = "dcu-cli";

        /// <summary>The command line of this process, without the program's path.</summary>
        public static string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs().Skip(1).ToArray();
        }

        /// <summary>Whether the command line client (dcu-cli) runs as another process.</summary>
        public static bool CliIsRunningAsAnotherProcess()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(CLI_PROCESS_NAME);
            try
            {
                return processes.Length > 0;
            }
            finally
            {
                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }
        }

        public void OnValidateArguments(SingleInstanceEventArgs e)
        {
            ValidateArguments?.Invoke(this, e);
        }

        public void OnProcessArguments(SingleInstanceEventArgs e)
        {
            ProcessArguments?.Invoke(this, e);
        }

        /// <summary>
        /// Starts this instance: the first one goes on (Succeeded); a later one passes its arguments to the first one
        /// and ends (AlreadyRunning), or Failed when the first one can't be reached.
        /// </summary>
        public StartupResult Startup(string[] args)
        {
            if (IsFirstInstance)
            {
                return StartupResult.Succeeded;
            }

            try
            {
                using (var pipe = new NamedPipeClientStream(".", _Name, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    byte[] data = Encoding.UTF8.GetBytes(string.Join("\n", args ?? new string[0]));
                    pipe.Write(data, 0, data.Length);
                }
                return StartupResult.AlreadyRunning;
            }
            catch (Exception)
            {
                return StartupResult.Failed;
            }
        }

        private void Listen()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(_Name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        pipe.WaitForConnectionAsync(_stop.Token).Wait();
                        using (var reader = new StreamReader(pipe, Encoding.UTF8))
                        {
                            string text = reader.ReadToEnd();
                            string[] args = text.Length == 0 ? new string[0] : text.Split('\n');
                            var e = new SingleInstanceEventArgs(false, args);
                            Application app = Application.Current;
                            Action deliver = () =>
                            {
                                OnValidateArguments(e);
                                if (!e.Cancel)
                                {
                                    OnProcessArguments(e);
                                }
                            };
                            if (app != null)
                            {
                                app.Dispatcher.BeginInvoke(deliver);
                            }
                            else
                            {
                                deliver();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    if (_stop.IsCancellationRequested)
                    {
                        return;
                    }
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _stop.Cancel();
            if (IsFirstInstance)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
            }
            _mutex.Dispose();
        }
    }
}

namespace Torritix.GUI.Core.Events
{
    /// <summary>A command line given to the single instance.</summary>
    public class SingleInstanceEventArgs : System.EventArgs
    {
        public SingleInstanceEventArgs(bool isInFirstRun, string[] arguments)
        {
            IsInFirstRun = isInFirstRun;
            Arguments = arguments ?? new string[0];
        }

        /// <summary>Whether the arguments are those of the first instance's own start.</summary>
        public bool IsInFirstRun { get; }

        public string[] Arguments { get; }

        /// <summary>Set to stop the arguments from being processed (or the instance from starting).</summary>
        public bool Cancel { get; set; }
    }
}
