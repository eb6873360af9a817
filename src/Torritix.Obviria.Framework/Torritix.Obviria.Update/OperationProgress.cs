using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A snapshot of the progress of an operation of the update service (IUpdate.GetOperationProgress).
    /// </summary>
    /// <remarks>
    /// The exception of a faulted operation travels as its type name and message, and is rebuilt on the
    /// receiving side (<see cref="Exception"/>), so that any exception type crosses the service boundary.
    /// </remarks>
    [DataContract]
    [Serializable]
    public class OperationProgress
    {
        #region Constructors

        public OperationProgress(
            Guid operationId,
            string owner,
            string invocationName,
            string itemName,
            long bytesDownloaded,
            long totalBytesToDownload,
            int currentItem,
            int totalItem,
            ProgressStage stage,
            float stageCompletion,
            float completion,
            bool isCancellationRequested,
            bool isFaulted,
            bool isCanceled,
            bool isCompleted,
            Exception exception,
            string itemId)
        {
            OperationId = operationId;
            Owner = owner;
            InvocationName = invocationName;
            ItemName = itemName;
            BytesDownloaded = bytesDownloaded;
            TotalBytesToDownload = totalBytesToDownload;
            CurrentItem = currentItem;
            TotalItem = totalItem;
            Stage = stage;
            StageCompletion = stageCompletion;
            Completion = completion;
            IsCancellationRequested = isCancellationRequested;
            IsFaulted = isFaulted;
            IsCanceled = isCanceled;
            IsCompleted = isCompleted;
            ItemId = itemId;
            if (exception != null)
            {
                ExceptionTypeName = exception.GetType().AssemblyQualifiedName;
                ExceptionMessage = exception.Message;
                _Exception = exception;
            }
        }

        #endregion

        #region Properties

        [DataMember] public Guid OperationId { get; private set; }

        [DataMember] public string Owner { get; private set; }

        [DataMember] public string InvocationName { get; private set; }

        [DataMember] public string ItemName { get; private set; }

        [DataMember] public string ItemId { get; private set; }

        [DataMember] public long BytesDownloaded { get; private set; }

        [DataMember] public long TotalBytesToDownload { get; private set; }

        [DataMember] public int CurrentItem { get; private set; }

        [DataMember] public int TotalItem { get; private set; }

        [DataMember] public ProgressStage Stage { get; private set; }

        [DataMember] public float StageCompletion { get; private set; }

        [DataMember] public float Completion { get; private set; }

        [DataMember] public bool IsCancellationRequested { get; private set; }

        [DataMember] public bool IsFaulted { get; private set; }

        [DataMember] public bool IsCanceled { get; private set; }

        [DataMember] public bool IsCompleted { get; private set; }

        [DataMember] public string ExceptionTypeName { get; private set; }

        [DataMember] public string ExceptionMessage { get; private set; }

        [NonSerialized]
        private Exception _Exception;

        /// <summary>
        /// The exception that faulted the operation, or null.
        /// </summary>
        public Exception Exception
        {
            get
            {
                if (_Exception == null && ExceptionTypeName != null)
                {
                    _Exception = RebuildException(ExceptionTypeName, ExceptionMessage);
                }
                return _Exception;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates an exception of the named type with the given message when the type can be had, else a plain
        /// <see cref="System.Exception"/> naming the original type.
        /// </summary>
        internal static Exception RebuildException(string typeName, string message)
        {
            try
            {
                var type = Type.GetType(typeName, false);
                if (type != null && typeof(Exception).IsAssignableFrom(type))
                {
                    var ctor = type.GetConstructor(new[] { typeof(string) });
                    if (ctor != null)
                    {
                        return (Exception)ctor.Invoke(new object[] { message });
                    }
                }
            }
            catch
            {
                // fall through to the plain exception
            }
            return new Exception($"{typeName?.Split(',')[0]}: {message}");
        }

        public override string ToString()
        {
            return $"{InvocationName} [{OperationId}] by {Owner}: stage {Stage} {StageCompletion:P0}, total {Completion:P0}, item {CurrentItem}/{TotalItem} '{ItemName}'"
                + $"{(IsCompleted ? ", completed" : string.Empty)}{(IsCanceled ? ", canceled" : string.Empty)}{(IsFaulted ? ", faulted: " + ExceptionMessage : string.Empty)}";
        }

        #endregion
    }
}
