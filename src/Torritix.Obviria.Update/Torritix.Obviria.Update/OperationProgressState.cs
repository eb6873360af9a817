/*
 * Holds the live progress of one operation and copies every value written to it into the shared
 * ServiceStateMonitor. Writes are allowed only inside a scope opened by Access: the returned
 * Accessor holds the object's lock and sets the access flag, and disposing it clears the flag and
 * releases the lock. A setter called outside that scope throws AccessDeniedException.
 * ToOperationProgress takes the same lock, so another thread cannot take a snapshot in the middle
 * of a writer's scope.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Update
{
    internal sealed class OperationProgressState
    {
        private readonly object _AccessSync = new object();
        /// <summary>
        /// Fetched once at construction; every setter writes through to this shared monitor.
        /// </summary>
        private readonly ServiceStateMonitor monitor = StateMonitorFactory.GetInstance();

        /// <summary>
        /// True only while an Accessor is alive, and every setter checks it before writing.
        /// </summary>
        private bool _IsAccessible;

        private string _ItemName;
        private string _ItemId;
        private long _BytesDownloaded;
        private long _TotalBytesToDownload;
        private int _CurrentItem;
        private int _TotalItem;
        private ProgressStage _Stage;
        private float _StageCompletion;
        private float _Completion;

        public string ItemName
        {
            get { return _ItemName; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _ItemName = value;
                monitor.ProgressItemName = value;
            }
        }

        public string ItemId
        {
            get { return _ItemId; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _ItemId = value;
                monitor.ProgressItemId = value;
            }
        }

        public long BytesDownloaded
        {
            get { return _BytesDownloaded; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _BytesDownloaded = value;
                monitor.ProgressBytesDownlaoded = value;
            }
        }

        public long TotalBytesToDownload
        {
            get { return _TotalBytesToDownload; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _TotalBytesToDownload = value;
                monitor.ProgressTotalBytesToDownlaod = value;
            }
        }

        public int CurrentItem
        {
            get { return _CurrentItem; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _CurrentItem = value;
                monitor.ProgressCurrentItem = value;
            }
        }

        public int TotalItem
        {
            get { return _TotalItem; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _TotalItem = value;
                monitor.ProgressTotalItems = value;
            }
        }

        public ProgressStage Stage
        {
            get { return _Stage; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _Stage = value;
                // The monitor stores the stage as the name of its enum value.
                monitor.ProgressStage = value.ToString();
            }
        }

        public float StageCompletion
        {
            get { return _StageCompletion; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _StageCompletion = value;
                monitor.ProgressStageCompletion = value;
            }
        }

        public float Completion
        {
            get { return _Completion; }
            set
            {
                if (!_IsAccessible)
                    throw new AccessDeniedException();

                _Completion = value;
                monitor.ProgressCompletion = value;
            }
        }

        /// <summary>
        /// Dispose on the result calls Monitor.Exit, so it must run exactly once and on the thread
        /// that called Access; a second Dispose throws SynchronizationLockException.
        /// </summary>
        public IDisposable Access()
        {
            return new Accessor(this);
        }

        /// <summary>
        /// Combines the stored item and stage values with the caller's identity and status flags.
        /// Monitor locks are reentrant, so calling this inside an Access scope on the same thread
        /// does not deadlock.
        /// </summary>
        public OperationProgress ToOperationProgress(
            Guid opearionId,
            string owner,
            string invocationName,
            bool isCancellationRequested,
            bool isFaulted,
            bool isCanceled,
            bool isCompleted,
            Exception exception
            )
        {
            lock (_AccessSync)
            {
                return new OperationProgress(
                    opearionId,
                    owner,
                    invocationName,
                    ItemName,
                    BytesDownloaded,
                    TotalBytesToDownload,
                    CurrentItem,
                    TotalItem,
                    Stage,
                    StageCompletion,
                    Completion,
                    isCancellationRequested,
                    isFaulted,
                    isCanceled,
                    isCompleted,
                    exception,
                    ItemId
                    );
            }
        }

        /// <summary>
        /// Scope object that holds the lock: it enters the lock before setting the flag and
        /// releases the lock only after clearing it.
        /// </summary>
        private sealed class Accessor : IDisposable
        {
            private readonly OperationProgressState _Owner;

            public Accessor(OperationProgressState owner)
            {
                // Blocks while another thread holds an Accessor or is inside ToOperationProgress.
                System.Threading.Monitor.Enter(owner._AccessSync);
                owner._IsAccessible = true;
                _Owner = owner;
            }

            public void Dispose()
            {
                _Owner._IsAccessible = false;
                System.Threading.Monitor.Exit(_Owner._AccessSync);
            }
        }
    }
}
