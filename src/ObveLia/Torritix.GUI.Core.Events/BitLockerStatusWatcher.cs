using System;
using System.Threading;
using Torritix.App.Core.Utilities;

namespace Torritix.GUI.Core.Events
{
    /// <summary>Called when the BitLocker state of the system drive changed.</summary>
    public delegate void OnBitLockerStatusChangedEventHandler();

    /// <summary>
    /// Watches the BitLocker state of the system drive (every few seconds) and calls the handler when it changes,
    /// until disposed or the application exits.
    /// </summary>
    public class BitLockerStatusWatcher : IDisposable
    {
        private static readonly TimeSpan _Interval = TimeSpan.FromSeconds(5);
        private readonly OnBitLockerStatusChangedEventHandler _handler;
        private readonly Timer _timer;
        private string _lastState;

        public BitLockerStatusWatcher(OnBitLockerStatusChangedEventHandler handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _lastState = ReadState();
            _timer = new Timer(Poll, null, _Interval, _Interval);
        }

        /// <summary>Set when the application exits: the watchers stop calling their handlers.</summary>
        public static bool AppExit { get; set; }

        private static string ReadState()
        {
            return BitLocker.IsBitLockerEnabled() + "/" + BitLocker.IsBitLockerOperationInProgress();
        }

        private void Poll(object state)
        {
            if (AppExit)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            try
            {
                string current = ReadState();
                if (current != _lastState)
                {
                    _lastState = current;
                    _handler();
                }
            }
            catch (Exception)
            {
                // The state can't be read now: try again at the next tick.
            }
        }

        /// <summary>Stops watching (while an operation of the client changes the state itself).</summary>
        public void StopWatcher()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>Watches again from the given state (operation in progress, enabled).</summary>
        public void StartWatcher(bool isOperationInProgress, bool isEnabled)
        {
            _lastState = isEnabled + "/" + isOperationInProgress;
            _timer.Change(_Interval, _Interval);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
