/*
 * Holds the outcome of a scan run: its arguments, exit code, whether it exited, and standard
 * output. The setters replace null with an empty ScanArguments or an empty string, so readers
 * never see null. ExitState converts the raw code to ScanExitStates and falls back to
 * UnknownError.
 */
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ScanResults
    {
        internal ScanResults(ScanArguments scanArgs, int exitCode, bool exited, string standardOut)
        {
            ExitCode = exitCode;
            StandardOut = standardOut;
            ScanArguments = scanArgs;
            Exited = exited;
        }

        public ScanArguments ScanArguments
        {
            get => _scanArgs;
            // A null value is replaced by a new default ScanArguments.
            set
            {
                _scanArgs = value;
                if (_scanArgs == null)
                {
                    _scanArgs = new ScanArguments();
                }
            }
        }

        public string StandardOut
        {
            get => _stdOut;
            set
            {
                // A null value is stored as an empty string.
                _stdOut = value;
                if (_stdOut == null)
                {
                    _stdOut = string.Empty;
                }
            }
        }

        public int ExitCode
        {
            get => _exitCode;
            set => _exitCode = value;
        }

        public bool Exited
        {
            get => _exited;
            set => _exited = value;
        }

        private bool _exited;
        private ScanArguments _scanArgs = new ScanArguments();
        /// <summary>
        /// Until a code is set, the exit code reads as UnknownError.
        /// </summary>
        private int _exitCode = (int)ScanExitStates.UnknownError;
        private string _stdOut = string.Empty;

        public ScanExitStates ExitState
        {
            get
            {
                // Only codes that are defined in the enum map directly. An undefined value, such
                // as one the scanner added, reports UnknownError.
                if (System.Enum.IsDefined(typeof(ScanExitStates), _exitCode))
                {
                    return (ScanExitStates)_exitCode;
                }
                else
                {
                    return ScanExitStates.UnknownError;
                }
            }
        }
    }
}
