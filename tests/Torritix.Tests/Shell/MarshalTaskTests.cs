using System;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Xunit;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// Calls into a module's AppDomain (plugins): the task of the other domain completes the caller's task with its
    /// result, its exception or its cancellation, and the caller's token cancels the other domain's work; objects made
    /// there for the caller (plugin context proxies) live as long as their owner.
    /// </summary>
    public class MarshalTaskTests
    {
        public sealed class Owner : CustomLifetimeMarshalByRefObject
        {
        }

        public sealed class Dependent : CustomLifetimeMarshalByRefObject
        {
            public Dependent(CustomLifetimeMarshalByRefObject owner) : base(owner)
            {
            }

            public string Where()
            {
                return AppDomain.CurrentDomain.FriendlyName;
            }
        }

        public sealed class RemoteWorker : MarshalByRefObject
        {
            public Dependent MakeDependent(CustomLifetimeMarshalByRefObject owner)
            {
                return new Dependent(owner);
            }

            public void Echo(TaskBridge<string> taskBridge, CancellationTokenBridge cancellationTokenBridge, string text)
            {
                MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge, token => Task.FromResult(text + " from " + AppDomain.CurrentDomain.FriendlyName));
            }

            public void WaitForCancel(TaskBridge<string> taskBridge, CancellationTokenBridge cancellationTokenBridge)
            {
                MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge, async token =>
                {
                    await Task.Delay(Timeout.Infinite, token);
                    return "not cancelled";
                });
            }

            public void Fail(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge)
            {
                MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge, token => Task.Run(() => throw new InvalidOperationException("failed remotely")));
            }
        }

        [Fact]
        public void ResultExceptionAndCancellationCrossTheAppDomain()
        {
            var domain = TestShell.NewDomain("marshal-test");
            try
            {
                var worker = TestShell.CreateIn<RemoteWorker>(domain);

                Assert.Equal("ping from marshal-test", MarshalTask.CallProxyAsync<string>(CancellationToken.None, (bridge, token) => worker.Echo(bridge, token, "ping")).Result);

                var failed = MarshalTask.CallProxyAsync(CancellationToken.None, (bridge, token) => worker.Fail(bridge, token));
                var failure = Assert.Throws<AggregateException>(() => failed.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal("failed remotely", Assert.IsType<InvalidOperationException>(failure.InnerException).Message);

                using (var cancellation = new CancellationTokenSource())
                {
                    var waiting = MarshalTask.CallProxyAsync<string>(cancellation.Token, (bridge, token) => worker.WaitForCancel(bridge, token));
                    Assert.False(waiting.Wait(200));
                    cancellation.Cancel();
                    var cancelled = Assert.Throws<AggregateException>(() => waiting.Wait(TimeSpan.FromSeconds(30)));
                    Assert.IsAssignableFrom<OperationCanceledException>(cancelled.InnerException);
                }
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ObjectOwnedAcrossTheAppDomainIsReleasedWithItsOwner()
        {
            var domain = TestShell.NewDomain("owner-test");
            try
            {
                var worker = TestShell.CreateIn<RemoteWorker>(domain);
                var owner = new Owner();
                var making = Task.Run(() => worker.MakeDependent(owner));
                Assert.True(making.Wait(TimeSpan.FromSeconds(30)), "registering with the owner across the AppDomain hung");
                var dependent = making.Result;
                Assert.Equal("owner-test", dependent.Where());

                owner.ScheduleForRelease();
                Assert.Throws<RemotingException>(() => dependent.Where());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
