using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// Thrown by <see cref="UpdateClient"/> when the operation it waits for was canceled on the service.
    /// </summary>
    [Serializable]
    public class UpdateOperationCancellationException : OperationCanceledException
    {
        public UpdateOperationCancellationException()
            : base("The update operation was canceled.")
        {
        }

        public UpdateOperationCancellationException(string message)
            : base(message)
        {
        }

        public UpdateOperationCancellationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UpdateOperationCancellationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
