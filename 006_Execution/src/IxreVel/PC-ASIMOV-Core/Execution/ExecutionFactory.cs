using System;
using System.Diagnostics;

namespace Torritix.Obviria.Execution
{
    public class ExecutionFactory
    {
        public static IExecutionOperation CreateExecution(string executableBinaryPath, string arguments, 
            bool hideWindow = false, bool runAsAdmin = false, string workingDirectory = null,
            bool ignoreOutput = false, bool isBios = false, int timeout = -1)
        {
            try
            {
                return new ExecutionOperation(executableBinaryPath, arguments, hideWindow, runAsAdmin, workingDirectory, ignoreOutput, isBios, timeout);
            }
            catch(Exception exp)
            {
                Trace.WriteLine(exp.Message);
                return null;
            }
        }
    }
}
