/*
 * Contract for the main view model: a version string, a hook for system inventory changes, error
 * reporting and a settable settings-enabled flag.
 */
using Torritix.GUI.Core.Constants;
using System.ComponentModel;


namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IMainViewModel : IViewModel, INotifyPropertyChanged
    {
        string Version { get; }

        void SystemInventoryChanged(object sender);

        /// <summary>
        /// A call with no arguments passes ApplicationErrorType.Generic and alert true; default
        /// values are fixed into callers at compile time.
        /// </summary>
        void ApplicationError(ApplicationErrorType type = ApplicationErrorType.Generic, bool alert = true);

        bool IsSettingsEnabled { get; set; }


    }
}
