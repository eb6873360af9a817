using Torritix.GUI.Core.Constants;
using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Base for installable updates. Each subclass decides how Results map to success or to an
    /// argument error.
    /// </summary>
    public abstract class DriverUpdate
    {
        /// <summary>
        /// Moved from DriverDownloader
        /// </summary>
        protected DriverUpdateState _state = DriverUpdateState.Unknown;

        /// <summary>
        /// Raised synchronously on the thread that sets State.
        /// </summary>
        public event EventHandler StateChanged;

        protected virtual void OnStateChanged(EventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null invocation.
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        public DriverUpdate()
        {
            // Subclass constructors run after this one and may overwrite these defaults.
            Results = null;
            Version = string.Empty;
            ReleaseID = string.Empty;
            Category = string.Empty;
            FilePath = string.Empty;
        }

        /// <summary>
        /// Corresponds to first class clarifier Name
        /// </summary>
        public virtual string Name
        {
            get; set;
        }

        /// <summary>
        /// Populated by RALTARIO.
        /// Location of the push package, dup or Windows Installer file.
        /// </summary>
        public virtual string FilePath { get; set; }

        /// <summary>
        /// Corresponds to PackageType in first class clarifier - ('custom') DUP, RPM, MSI, MSU, BIN
        /// Note: Driver cab does not use this
        /// </summary>
        public virtual DriverUpdateType Type { get; set; }

        /// <summary>
        /// Holds the results for the system scan 
        /// </summary>
        public virtual DriverUpdateResults Results { get; set; }

        /// <summary>
        /// The manufacturer's version of this driver contained in this package. <TorritixVersion element
        /// </summary>
        public virtual string Version { get; set; }

        /// <summary>
        /// Unique identifier for the driver - corresponds to release 'id' in the attached xsd
        /// </summary>
        public virtual string ReleaseID { get; set; }

        /// <summary>
        /// Driver type / category
        /// </summary>
        public virtual string Category { get; set; }

        /// <summary>
        /// This driver has been selected for deploy / download.
        /// Matches to enumerated list
        /// </summary>
        public virtual DriverUpdateState State
        {
            get
            {
                return _state;
            }
            set
            {
                // StateChanged fires only on a real change; assigning the current state raises
                // nothing.
                if (value != _state)
                {
                    _state = value;
                    OnStateChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Store information about the update
        /// </summary>
        public virtual string Message { get; set; }

        /// <summary>
        /// Inspects the updated report stored in DriverUpdateResults to determine
        /// if the install was a success or not.
        /// </summary>
        public abstract bool IsResultSuccess { get; }

        /// <summary>
        /// Inspects the update report stored in DriverUpdateResults to determine
        /// if the install encountered an argument parsing error.
        /// </summary>
        public abstract bool IsResultIsArgError { get; }
    }
}
