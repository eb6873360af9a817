using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// A MarshalByRefObject that lives, across AppDomain boundaries, until it is scheduled for release rather than
    /// until a lease runs out. An object created with an owner is released together with its owner.
    /// </summary>
    public abstract class CustomLifetimeMarshalByRefObject : MarshalByRefObject
    {
        private readonly object _Sync = new object();

        private readonly List<CustomLifetimeMarshalByRefObject> _Dependents = new List<CustomLifetimeMarshalByRefObject>();

        private bool _Released;

        protected CustomLifetimeMarshalByRefObject()
        {
        }

        /// <summary>
        /// Creates an object whose lifetime ends with the owner's.
        /// </summary>
        protected CustomLifetimeMarshalByRefObject(CustomLifetimeMarshalByRefObject owner)
        {
            owner?.AddDependent(this);
        }

        /// <summary>
        /// No lease: the object stays reachable from other AppDomains until it is released.
        /// </summary>
        public sealed override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Disconnects the object (and the objects it owns) from remote callers.
        /// </summary>
        public virtual void ScheduleForRelease()
        {
            List<CustomLifetimeMarshalByRefObject> dependents;
            lock (_Sync)
            {
                if (_Released)
                {
                    return;
                }

                _Released = true;
                dependents = new List<CustomLifetimeMarshalByRefObject>(_Dependents);
                _Dependents.Clear();
            }

            foreach (var dependent in dependents)
            {
                try
                {
                    dependent.ScheduleForRelease();
                }
                catch (Exception)
                {
                    // the dependent's AppDomain may be gone already
                }
            }

            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Called (possibly from another AppDomain) by an object created with this one as its owner.
        /// (Virtual, as ScheduleForRelease: Mono runs a non-virtual call made inside this class's constructor on the
        /// proxy itself instead of forwarding it to the other AppDomain.)
        /// </summary>
        public virtual void AddDependent(CustomLifetimeMarshalByRefObject dependent)
        {
            var releaseNow = false;
            lock (_Sync)
            {
                if (_Released)
                {
                    releaseNow = true;
                }
                else
                {
                    _Dependents.Add(dependent);
                }
            }

            if (releaseNow)
            {
                dependent.ScheduleForRelease();
            }
        }
    }
}
