using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// The service refuses operations for now (it is starting, stopping or updating itself).
    /// </summary>
    [Serializable]
    public class ServiceBlockedException : InvalidOperationException
    {
        /// <summary>Id of the pseudo operation whose progress a client sees while the service is blocked.</summary>
        public static readonly Guid SERVICE_BLOCKED_GUID = new Guid("5a0b3b57-6d51-4c2c-9a52-0f2b7f3f6d10");

        /// <summary>Creates the exception.</summary>
        public ServiceBlockedException() : base("The service is blocked and does not take operations now.")
        {
        }

        /// <summary>Creates the exception with a message.</summary>
        public ServiceBlockedException(string message) : base(message)
        {
        }

        /// <summary>Creates the exception with a message and its cause.</summary>
        public ServiceBlockedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Deserializes the exception.</summary>
        protected ServiceBlockedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Whether the exception (or one it wraps) tells that the service is blocked while it initializes (starts),
        /// not by its self-update: a ServiceBlockedException, or the WCF fault that carries one.
        /// </summary>
        public static bool IsExceptionServiceInit(Exception exception)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        if (IsExceptionServiceInit(inner))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                if (current is ServiceBlockedException)
                {
                    return !(current is SelfUpdateException) && !(current is ChainedUpdateException);
                }

                if (current is System.ServiceModel.FaultException fault && fault.Code?.Name == nameof(ServiceBlockedException))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The service is blocked by its self-update.
    /// </summary>
    [Serializable]
    public class SelfUpdateException : ServiceBlockedException
    {
        /// <summary>Creates the exception with a message.</summary>
        public SelfUpdateException(string message) : base(message)
        {
        }

        /// <summary>Deserializes the exception.</summary>
        protected SelfUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The service is blocked by the update chained to its self-update (after its restart).
    /// </summary>
    [Serializable]
    public class ChainedUpdateException : ServiceBlockedException
    {
        /// <summary>Creates the exception with a message.</summary>
        public ChainedUpdateException(string message) : base(message)
        {
        }

        /// <summary>Deserializes the exception.</summary>
        protected ChainedUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
