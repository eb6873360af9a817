using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// A reference count that starts at one and calls its release action when it drops to zero.
    /// </summary>
    public interface IReferenceCountable
    {
        /// <summary>
        /// Adds a reference; returns the new count.
        /// </summary>
        int AddRef();

        /// <summary>
        /// Drops a reference; at zero the release action gets the state. Returns the new count.
        /// </summary>
        int Release(object state);
    }

    /// <summary>
    /// Reference count of an object of type T.
    /// </summary>
    public class ReferenceCountable<T> : IReferenceCountable
    {
        private readonly Action<object> _ReleaseAction;

        private int _Count = 1;

        public ReferenceCountable(Action<object> releaseAction)
        {
            _ReleaseAction = releaseAction ?? throw new ArgumentNullException(nameof(releaseAction));
        }

        public int AddRef()
        {
            int count;
            do
            {
                count = Volatile.Read(ref _Count);
                if (count <= 0)
                {
                    throw new ObjectDisposedException(typeof(T).Name, "The object is already released");
                }
            }
            while (Interlocked.CompareExchange(ref _Count, count + 1, count) != count);

            return count + 1;
        }

        public int Release(object state)
        {
            int count;
            do
            {
                count = Volatile.Read(ref _Count);
                if (count <= 0)
                {
                    return 0;
                }
            }
            while (Interlocked.CompareExchange(ref _Count, count - 1, count) != count);

            if (count == 1)
            {
                _ReleaseAction(state);
            }

            return count - 1;
        }
    }
}
