using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Runs a task-returning call in another AppDomain: the caller's side (CallProxyAsync) hands a task bridge and
    /// a cancellation token bridge to the other side, which (CallActualAsync) runs the real call and completes the bridge.
    /// </summary>
    public static class MarshalTask
    {
        /// <summary>
        /// Caller's side: returns the task that the other AppDomain completes.
        /// </summary>
        public static Task<T> CallProxyAsync<T>(CancellationToken cancellationToken, Action<TaskBridge<T>, CancellationTokenBridge> call)
        {
            var taskBridge = new TaskBridge<T>();
            var cancellationTokenBridge = new CancellationTokenBridge(cancellationToken);
            try
            {
                call(taskBridge, cancellationTokenBridge);
            }
            catch (Exception exception)
            {
                taskBridge.SetException(exception);
            }

            return ReleaseWhenDone(taskBridge.Task, cancellationTokenBridge);
        }

        /// <summary>
        /// Caller's side for calls without a result.
        /// </summary>
        public static Task CallProxyAsync(CancellationToken cancellationToken, Action<TaskBridge, CancellationTokenBridge> call)
        {
            var taskBridge = new TaskBridge();
            var cancellationTokenBridge = new CancellationTokenBridge(cancellationToken);
            try
            {
                call(taskBridge, cancellationTokenBridge);
            }
            catch (Exception exception)
            {
                taskBridge.SetException(exception);
            }

            return ReleaseWhenDone(taskBridge.Task, cancellationTokenBridge);
        }

        /// <summary>
        /// Other side: runs the call with a token that follows the caller's and completes the caller's task.
        /// </summary>
        public static void CallActualAsync<T>(TaskBridge<T> taskBridge, CancellationTokenBridge cancellationTokenBridge, Func<CancellationToken, Task<T>> call)
        {
            var cancellationToken = CancellationTokenBridge.CreateLinkedToken(cancellationTokenBridge, out var registration);
            Task<T> task;
            try
            {
                task = call(cancellationToken);
            }
            catch (Exception exception)
            {
                registration.Dispose();
                taskBridge.SetException(exception);
                return;
            }

            task.ContinueWith(done =>
            {
                registration.Dispose();
                if (done.IsFaulted)
                {
                    taskBridge.SetException(done.Exception.InnerExceptions.Count == 1 ? done.Exception.InnerException : done.Exception);
                }
                else if (done.IsCanceled)
                {
                    taskBridge.SetCanceled();
                }
                else
                {
                    taskBridge.SetResult(done.Result);
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Other side for calls without a result.
        /// </summary>
        public static void CallActualAsync(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge, Func<CancellationToken, Task> call)
        {
            var cancellationToken = CancellationTokenBridge.CreateLinkedToken(cancellationTokenBridge, out var registration);
            Task task;
            try
            {
                task = call(cancellationToken);
            }
            catch (Exception exception)
            {
                registration.Dispose();
                taskBridge.SetException(exception);
                return;
            }

            task.ContinueWith(done =>
            {
                registration.Dispose();
                if (done.IsFaulted)
                {
                    taskBridge.SetException(done.Exception.InnerExceptions.Count == 1 ? done.Exception.InnerException : done.Exception);
                }
                else if (done.IsCanceled)
                {
                    taskBridge.SetCanceled();
                }
                else
                {
                    taskBridge.SetCompleted();
                }
            }, TaskScheduler.Default);
        }

        private static async Task<T> ReleaseWhenDone<T>(Task<T> task, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            finally
            {
                cancellationTokenBridge.ScheduleForRelease();
            }
        }

        private static async Task ReleaseWhenDone(Task task, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            finally
            {
                cancellationTokenBridge.ScheduleForRelease();
            }
        }
    }
}
