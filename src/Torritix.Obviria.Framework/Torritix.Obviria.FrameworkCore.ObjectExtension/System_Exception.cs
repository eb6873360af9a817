using System;
using System.Runtime.ExceptionServices;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Exception helpers.
    /// </summary>
    public static class System_Exception
    {
        /// <summary>
        /// Throws the exception again keeping its original stack trace; declared to return it so that callers can
        /// write <c>throw System_Exception.ReThrow(e)</c>.
        /// </summary>
        public static Exception ReThrow(Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
            return exception;
        }
    }
}
