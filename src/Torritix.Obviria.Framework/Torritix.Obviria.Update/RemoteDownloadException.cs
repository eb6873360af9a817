using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Thrown when a remote file (catalog, package, collector) cannot be downloaded: the host or proxy is unreachable.
    /// </summary>
    [Serializable]
    public class RemoteDownloadException : Exception
    {
        public RemoteDownloadException()
            : base("The remote file could not be downloaded.")
        {
        }

        public RemoteDownloadException(string message)
            : base(message)
        {
        }

        public RemoteDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected RemoteDownloadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// True when the exception, or one it wraps (inner, aggregate, or a WCF fault naming this type), is a
        /// RemoteDownloadException; gives its message.
        /// </summary>
        public static bool IsRemoteDownloadException(Exception exception, out string message)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is RemoteDownloadException
                    || (current is FaultException<ExceptionDetail> fault && fault.Detail?.Type == typeof(RemoteDownloadException).FullName))
                {
                    message = current.Message;
                    return true;
                }
                if (current is AggregateException aggregate)
                {
                    foreach (var inner in aggregate.InnerExceptions)
                    {
                        if (IsRemoteDownloadException(inner, out message))
                        {
                            return true;
                        }
                    }
                }
            }
            message = null;
            return false;
        }
    }
}
