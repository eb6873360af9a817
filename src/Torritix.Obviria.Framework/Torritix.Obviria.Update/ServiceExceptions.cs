using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown when an operation is refused because the service is running another one.
    /// </summary>
    [Serializable]
    public class ServiceBusyException : InvalidOperationException
    {
        public ServiceBusyException()
            : base("The service is busy with another operation.")
        {
        }

        public ServiceBusyException(string message)
            : base(message)
        {
        }

        protected ServiceBusyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Whether the exception, or one it wraps, is a <see cref="ServiceBusyException"/>; its message is given back.
        /// </summary>
        public static bool IsServiceBusyException(Exception exception, ref string message)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is AggregateException aggregate && aggregate.InnerExceptions.Count > 0)
                {
                    current = aggregate.Flatten().InnerExceptions[0];
                }

                if (current is ServiceBusyException)
                {
                    message = current.Message;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Thrown when an operation is refused because the system must be restarted first.
    /// </summary>
    [Serializable]
    public class RebootPendingException : InvalidOperationException
    {
        public RebootPendingException()
            : base("A reboot is pending.")
        {
        }

        public RebootPendingException(string message)
            : base(message)
        {
        }

        protected RebootPendingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
