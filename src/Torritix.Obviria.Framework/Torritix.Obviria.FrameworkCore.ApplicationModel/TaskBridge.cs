using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Carries the outcome of a task run in another AppDomain back to the caller's task: created in the caller's
    /// domain, completed (by reference) from the other one.
    /// </summary>
    public class TaskBridge : CustomLifetimeMarshalByRefObject
    {
        private readonly TaskCompletionSource<object> _Completion =
            new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The caller's task.
        /// </summary>
        public Task Task => _Completion.Task;

        public void SetCompleted()
        {
            _Completion.TrySetResult(null);
            ScheduleForRelease();
        }

        public void SetException(Exception exception)
        {
            _Completion.TrySetException(exception);
            ScheduleForRelease();
        }

        public void SetCanceled()
        {
            _Completion.TrySetCanceled();
            ScheduleForRelease();
        }
    }

    /// <summary>
    /// Carries the result of a task run in another AppDomain back to the caller's task.
    /// </summary>
    public class TaskBridge<T> : CustomLifetimeMarshalByRefObject
    {
        private readonly TaskCompletionSource<T> _Completion =
            new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The caller's task.
        /// </summary>
        public Task<T> Task => _Completion.Task;

        public void SetResult(T result)
        {
            _Completion.TrySetResult(result);
            ScheduleForRelease();
        }

        public void SetException(Exception exception)
        {
            _Completion.TrySetException(exception);
            ScheduleForRelease();
        }

        public void SetCanceled()
        {
            _Completion.TrySetCanceled();
            ScheduleForRelease();
        }
    }
}
