using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// The caller may not do what it asked (e.g. change a value outside its access window, or an admin-only call).
    /// </summary>
    [Serializable]
    public class AccessDeniedException : UnauthorizedAccessException
    {
        /// <summary>Creates the exception.</summary>
        public AccessDeniedException() : base("Access denied.")
        {
        }

        /// <summary>Creates the exception with a message.</summary>
        public AccessDeniedException(string message) : base(message)
        {
        }

        /// <summary>Creates the exception with a message and its cause.</summary>
        public AccessDeniedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Deserializes the exception.</summary>
        protected AccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Helpers to examine exceptions.
    /// </summary>
    public static class ExceptionUtility
    {
        /// <summary>
        /// Whether the exception, or one it wraps (inner or aggregated, at any depth), is a T; message is that exception's message.
        /// </summary>
        public static bool CheckExceptionType<T>(Exception exception, out string message) where T : Exception
        {
            message = null;
            if (exception == null)
            {
                return false;
            }

            if (exception is T)
            {
                message = exception.Message;
                return true;
            }

            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    if (CheckExceptionType<T>(inner, out message))
                    {
                        return true;
                    }
                }

                return false;
            }

            return CheckExceptionType<T>(exception.InnerException, out message);
        }
    }
}
