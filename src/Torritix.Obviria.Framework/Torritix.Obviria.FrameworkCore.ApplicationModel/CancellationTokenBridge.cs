using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Hands a cancellation token of the caller's AppDomain to another AppDomain: the other side gets a token of
    /// its own that is cancelled when the caller's token is.
    /// </summary>
    public class CancellationTokenBridge : CustomLifetimeMarshalByRefObject
    {
        private readonly CancellationToken _CancellationToken;

        public CancellationTokenBridge(CancellationToken cancellationToken)
        {
            _CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Makes a token in the current (the other) AppDomain that follows the bridged token. Static, so that it runs
        /// where it is called: a token cannot cross AppDomains, only the sink (by reference) does.
        /// </summary>
        public static CancellationToken CreateLinkedToken(CancellationTokenBridge bridge, out IDisposable registration)
        {
            var source = new CancellationTokenSource();
            var sink = new CancellationSink(source);
            var bridgeRegistration = bridge.Register(sink);
            registration = new LinkedRegistration(bridgeRegistration, sink);
            return source.Token;
        }

        /// <summary>
        /// Calls the sink's Cancel when the bridged token is cancelled (at once when it already is).
        /// </summary>
        public IDisposable Register(CancellationSink sink)
        {
            var registration = _CancellationToken.Register(() =>
            {
                try
                {
                    sink.Cancel();
                }
                catch (Exception)
                {
                    // the other AppDomain may be gone already
                }
            });

            return new Registration(registration);
        }

        /// <summary>
        /// Cancels a token source of its own AppDomain when asked from another.
        /// </summary>
        public sealed class CancellationSink : CustomLifetimeMarshalByRefObject, IDisposable
        {
            private readonly CancellationTokenSource _Source;

            public CancellationSink(CancellationTokenSource source)
            {
                _Source = source;
            }

            public void Cancel()
            {
                _Source.Cancel();
            }

            public void Dispose()
            {
                ScheduleForRelease();
                _Source.Dispose();
            }
        }

        private sealed class LinkedRegistration : IDisposable
        {
            private readonly IDisposable _BridgeRegistration;

            private readonly CancellationSink _Sink;

            public LinkedRegistration(IDisposable bridgeRegistration, CancellationSink sink)
            {
                _BridgeRegistration = bridgeRegistration;
                _Sink = sink;
            }

            public void Dispose()
            {
                try
                {
                    _BridgeRegistration.Dispose();
                }
                catch (Exception)
                {
                    // the caller's AppDomain may be gone already
                }

                _Sink.Dispose();
            }
        }

        private sealed class Registration : CustomLifetimeMarshalByRefObject, IDisposable
        {
            private readonly CancellationTokenRegistration _Registration;

            public Registration(CancellationTokenRegistration registration)
            {
                _Registration = registration;
            }

            public void Dispose()
            {
                _Registration.Dispose();
                ScheduleForRelease();
            }
        }
    }
}
