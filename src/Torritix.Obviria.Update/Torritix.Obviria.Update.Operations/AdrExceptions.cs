using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Thrown by the driver restore (AdrOperation) when no driver pack of the catalog fits this system.
    /// </summary>
    [Serializable]
    public class SystemNotSupportedException : Exception
    {
        public SystemNotSupportedException(string message) : base(message)
        {
        }

        protected SystemNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown by the driver restore (AdrOperation) when the extracted driver pack is not valid (its manifest fails
    /// DriverLibraryInstaller's validation).
    /// </summary>
    [Serializable]
    public class InvalidDriverPackageException : Exception
    {
        public InvalidDriverPackageException(string message) : base(message)
        {
        }

        protected InvalidDriverPackageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
