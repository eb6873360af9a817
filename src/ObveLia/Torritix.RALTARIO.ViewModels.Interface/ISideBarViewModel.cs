using Torritix.GUI.Core.Constants;
using System;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// The DateTime members are not nullable. Even before any check or install has happened,
    /// implementations must still return some DateTime value.
    /// </summary>
    public interface ISideBarViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the device model name based on the system inventory
        /// </summary>
        string ModelName { get; }

        string ModelId { get; }

        /// <summary>
        /// Returns the device service tag based on the system inventory
        /// </summary>
        string ServiceTag { get; }

        /// <summary>
        /// Retrieves the last time the user checked for updates
        /// </summary>
        DateTime LastCheckForUpdates { get; }

        /// <summary>
        /// Retrieves the last time the user install updates
        /// </summary>
        DateTime LastInstallUpdates { get; }

        SystemType SystemType { get; }

        bool IsAppIdle { get; }

        bool IsLinksEnabled { get; set; }
        /// <summary>
        /// Refresh is the only method here. Apart from IsLinksEnabled, every member is read-only.
        /// </summary>
        void Refresh();
    }
}
