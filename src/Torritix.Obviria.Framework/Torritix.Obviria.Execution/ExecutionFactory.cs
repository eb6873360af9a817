/*
 * Builds a process execution operation, folding the output-related flags into the hide-window and
 * ignore-output settings the operation accepts; any construction error is traced and turned into a
 * null result.
 */
using System;
using System.Diagnostics;

namespace Torritix.Obviria.Execution
{
    public class ExecutionFactory
    {
        public static IExecutionOperation CreateExecution(string executableBinaryPath, string arguments, 
            bool hideWindow = false, bool runAsAdmin = false, string workingDirectory = null,
            bool ignoreOutput = false, bool isBios = false, int timeout = -1,
            bool captureOutput = false, bool redirectOutput = false, bool failExecutionOnTimeout = false,
            bool includeOutput = false, bool includeError = false, bool noWindow = false, bool asynchronous = true)
        {
            try
            {
                // Capturing the output needs a hidden window (no shell execute); a timeout always fails the execution.
                bool capture = captureOutput || redirectOutput || includeOutput || includeError;
                // For example, captureOutput true with hideWindow false and ignoreOutput true
                // passes hideWindow true and ignoreOutput false, so output is redirected.
                return new ExecutionOperation(executableBinaryPath, arguments, hideWindow || noWindow || capture, runAsAdmin, workingDirectory, ignoreOutput && !capture, isBios, timeout);
            }
            catch(Exception exp)
            {
                Trace.WriteLine(exp.Message);
                // Callers must check for null: an empty executable path makes the constructor
                // throw, and that exception ends here.
                return null;
            }
        }
    }
}
