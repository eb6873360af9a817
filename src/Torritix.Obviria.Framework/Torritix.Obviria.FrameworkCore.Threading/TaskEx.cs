using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Task helpers.
    /// </summary>
    public static class TaskEx
    {
        /// <summary>A completed task.</summary>
        public static Task CompletedTask
        {
            get { return Task.FromResult(true); }
        }

        /// <summary>
        /// A task that ends as the task ends, or, once the token is cancelled, waits abandonInterval more for it and
        /// then ends cancelled (the task is abandoned).
        /// </summary>
        public static Task AsCancellable(this Task task, CancellationToken cancellationToken, TimeSpan abandonInterval)
        {
            var cancelled = new TaskCompletionSource<bool>();
            var registration = cancellationToken.Register(() =>
                Task.Delay(abandonInterval).ContinueWith(_ => cancelled.TrySetCanceled(), TaskScheduler.Default));
            return Task.WhenAny(task, cancelled.Task).ContinueWith(finished =>
            {
                registration.Dispose();
                return finished.Result;
            }, TaskScheduler.Default).Unwrap();
        }
    }
}
