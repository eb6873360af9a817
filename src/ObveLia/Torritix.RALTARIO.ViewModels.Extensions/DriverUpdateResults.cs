namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class DriverUpdateResults
    {
        /// <summary>
        /// Holds the console output
        /// </summary>
        protected string _consoleOutput = string.Empty;

        /// <summary>
        /// Expose the Return code of the driver update
        /// </summary>
        public int ExitCode
        {
            get { return _returnCode; }
            internal set
            {
                _returnCode = value;
            }
        }

        /// <summary>
        /// Starts at int.MaxValue rather than 0, so an unset result never reads as exit code 0.
        /// </summary>
        protected int _returnCode = int.MaxValue;

        /// <summary>
        /// Expose the console output of the driver update
        /// </summary>
        public string ConsoleOutput
        {
            get { return _consoleOutput; }
            internal set
            {
                // Null is stored as empty, so readers never see null. Only this assembly can set
                // the value.
                _consoleOutput = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Store the Logs created specifically by a DUP/CUSTOM .exe
        /// </summary>
        protected string _logOutput = string.Empty;

        /// <summary>
        /// Expose the Logs created specifically by a DUP/CUSTOM .exe
        /// </summary>
        public string LogOutput
        {
            get { return _logOutput; }
            internal set
            {
                _logOutput = value ?? string.Empty;
            }
        }
    }
}
