/*
 * Manages the download folder stored in Settings.General.DownloadPath and its validation message.
 * Validation runs on a new session, after a folder is picked in the browse dialog, and from the
 * class's own PropertyChanged handler when DownloadPath or all properties change.
 * ValidateDownloadLocation checks the path as a directory and sets DownloadPathValidationMessage
 * to either a localized warning or empty. Errors while storing a new path are shown to the user in
 * a message box rather than thrown.
 */
using System;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Loc = Torritix.GUI.Core.Resources.Localization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class DownloadLocationSettingsViewModelBase : ViewModel, IDownloadLocationSettingsViewModel, IViewModel
    {
        private DelegateCommand<Torritix_Window> _browseDownloadPath;

        public bool IsDownloadPathEnabled => Common.IsControlEnabled();

        public string DownloadPath
        {
            get
            {
                return Settings.General.DownloadPath;
            }

            set
            {
                // If UpdateViewSetting throws, the user sees the inaccessible-folder warning and
                // the setter returns without rethrowing, so callers such as bindings and
                // DoSelectDownloadPath carry on.
                try
                {
                    UpdateViewSetting(() => Settings.General.DownloadPath = value);
                } 
                catch(Exception )
                {
                    string downloadPathValidationMessage = App.LoadResource<string>(Loc.LocalizationResources.LocalInaccessibleFolderLocation);
                    Torritix_MessageBox.Show(App.LoadResource<string>(Loc.LocalizationResources.LocalValidationWarningHeading), downloadPathValidationMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
            }
        }

        private string _downloadPathValidationMessage = string.Empty;

        public DownloadLocationSettingsViewModelBase()
            : base()
        {
            // Subscribes to its own change notifications so that a new path is validated as it
            // changes.
            PropertyChanged += DownloadLocationSettingsViewModelBase_PropertyChanged;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            ValidateDownloadLocation();
        }

        #region SelectDownloadPathCommand

        public ICommand SelectDownloadPathCommand => _browseDownloadPath ?? (_browseDownloadPath = new DelegateCommand<Torritix_Window>(DoSelectDownloadPath, CanSelectDownloadPath));

        /// <summary>
        /// On Browse button click - Open and close the folder browser dialog
        /// </summary>
        private void DoSelectDownloadPath(Torritix_Window owner)
        {
            // Get the download path
            var temp = DownloadPath;

            if (owner == null)
            {
                return;
            }

            // dim the owner window while browsing for folders
            owner.ShadeDown();

            #region Browse for download path

            // SelectedPath is seeded with the current setting so the dialog starts at the existing
            // folder.
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = App.LoadResource<string>(Loc.LocalizationResources.LocalDownloadFileLocation),
                SelectedPath = DownloadPath
            };

            // The dialog is shown without an owner argument, and the owner stays shaded until it
            // closes and ShadeUp runs.
            var status = dialog.ShowDialog();
            if (System.Windows.Forms.DialogResult.OK == status)
            {
                DownloadPath = dialog.SelectedPath;
                // Validating explicitly after the assignment keeps the message current even if no
                // DownloadPath notification arrives.
                ValidateDownloadLocation();
            }

            owner.ShadeUp();
            #endregion
        }

        /// <summary>
        /// Availability depends only on the control-enabled check.
        /// </summary>
        private bool CanSelectDownloadPath(Torritix_Window owner)
        {
            return IsDownloadPathEnabled;
        }
        #endregion

        private void DownloadLocationSettingsViewModelBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property names below are string literals rather than nameof. Renaming
            // DownloadPath or DownloadPathValidationMessage without updating them would stop this
            // handler from validating or from skipping its own message.
            string propertyName = e.PropertyName;

            // avoid recursive validation
            if ("DownloadPathValidationMessage".Equals(propertyName))
            {
                return;
            }

            if (string.IsNullOrEmpty(propertyName) || "DownloadPath".Equals(propertyName))
            {
                ValidateDownloadLocation();
            }
        }

        public string DownloadPathValidationMessage
        {
            get
            {
                return _downloadPathValidationMessage;
            }

            // Private setter, so only ValidateDownloadLocation writes the message.
            private set
            {
                SetProperty(ref _downloadPathValidationMessage, value);
            }
        }

        public bool ValidateDownloadLocation()
        {
            string reason;
            // The reason text is discarded. Any result other than Valid sets the
            // inaccessible-folder warning and returns false; Valid clears the message and returns
            // true.
            var result = Asimov.FrameworkCore.Utility.FilePathUtility.ValidateDirectoryPath(DownloadPath, out reason, false, null, true);
            if (result != Asimov.FrameworkCore.Utility.FilePathUtility.PathValidationResult.Valid)
            {
                DownloadPathValidationMessage = App.LoadResource<string>(Loc.LocalizationResources.LocalInaccessibleFolderLocation);
                return false;
            }

            DownloadPathValidationMessage = string.Empty;
            return true;
        }
    }
}
