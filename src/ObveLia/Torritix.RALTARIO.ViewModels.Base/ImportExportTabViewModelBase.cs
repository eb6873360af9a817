/*
 * Exports and imports the user settings file from the settings window. Export first requires every
 * setting to pass validation, offers to save unsaved changes, then writes the chosen file with
 * Settings.Export. Import asks before overwriting, reads the chosen file through XmlImporter and
 * refreshes the settings views. Both dialogs start in the last successful export/import folder if
 * it still exists, restore the process working directory afterwards and report failure through
 * MainViewModel.ApplicationError. ExportPathValidationMessage holds the inaccessible-folder
 * warning for export and is cleared on a new session or a full property refresh.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using ContentResx = Torritix.RALTARIO.Resources.Localization.LocalizationResources;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.Resources.Localization;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using Loc = Torritix.GUI.Core.Resources.Localization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class ImportExportTabViewModelBase : ViewModel, IImportExportTabViewModel, IViewModel
    {
        /// <summary>
        /// Constant true, so CanSave keeps the import command available at all times; the export
        /// command gets no availability check at all.
        /// </summary>
        private const bool CAN_SAVE = true;

        private DelegateCommand<Torritix_Window> _exportSettingsCmd;
        private DelegateCommand<Torritix_Window> _importSettingsCmd;

        public bool IsImportExportEnabled => Common.IsControlEnabled();

        protected readonly Asimov.Logger.ILog _logger = Asimov.Logger.LogManager.GetLogger(typeof(ImportExportTabViewModelBase));

        private string _exportPathValidationMessage = string.Empty;

        public ImportExportTabViewModelBase()
            : base()
        {
            PropertyChanged += ImportExportTabViewModelBase_PropertyChanged;
        }

        #region ExportSettingsCommand
        /// <summary>
        /// Both commands are created once on first read and cached in their fields.
        /// </summary>
        public ICommand ExportSettingsCommand => _exportSettingsCmd ?? (_exportSettingsCmd =
            new DelegateCommand<Torritix_Window>(DoExportUserSettings, null));

        #endregion

        #region ImportSettingsCommand
        public ICommand ImportSettingsCommand => _importSettingsCmd ?? (_importSettingsCmd =
            new DelegateCommand<Torritix_Window>(DoImportUserSettings, CanSave));
        #endregion

        /// <summary>
        /// Update validation messages when relevant properties change
        /// </summary>
        private void ImportExportTabViewModelBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;

            // avoid recursive validation
            if (nameof(ExportPathValidationMessage).Equals(propertyName))
            {
                return;
            }

            // Only a whole-object refresh, signalled by a null or empty property name, clears the
            // export message; changes to named properties leave it as is.
            if (string.IsNullOrEmpty(propertyName))
            {
                ExportPathValidationMessage = string.Empty;
            }
        }

        private void DoExportUserSettings(Torritix_Window owner)
        {
            // Export needs SettingsView both to validate and to shade, so any other owner makes
            // the command do nothing.
            var settingsView = owner as SettingsView;
            if (settingsView == null)
            {
                return;
            }

            // Validate all settings
            if (!App.Current.ViewModelLocator.SettingsViewModel.ValidateSettings(settingsView))
            {
                // Validation runs before shading, so this early return leaves nothing to undo.
                _logger.Info("Unable to export settings because the settings are invalid");

                // Warn that there were validation errors
                string validationWarningMessage = App.LoadResource<string>(ContentResx.LocalValidationWarningMessage);
                string validationErrorHeading = App.LoadResource<string>(ContentResx.LocalValidationWarningHeading);
                
                Torritix_MessageBox.Show(owner, validationErrorHeading, validationWarningMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);

                // Update the failed validation string value on UI
                App.Current.ViewModelLocator.SettingsViewModel.ValidateSettings(settingsView);

                return;
            }

            // The normal flow from here ends at the ShadeUp call at the bottom of the method.
            settingsView.ShadeDown();
            if (Settings.HasUnsavedChanges())
            {
                string warningMessage = App.LoadResource<string>(ContentResx.LocalUnsavedChangesWarningMessage);
                string warningHeading = App.LoadResource<string>(ContentResx.LocalUnsavedChangesWarningHeading);
                var userChoice = Torritix_MessageBox.Show(owner, warningHeading, warningMessage, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
                // Yes stamps SettingsModifiedTime with the local time in the current culture's
                // default format, persists the pending view edits and creates a new writable view.
                // No skips all of this, and the export still goes ahead.
                if (userChoice == System.Windows.MessageBoxResult.Yes)
                {
                    var now = DateTime.Now.ToString();
                    Settings.General.SettingsModifiedTime = now;
                    _logger.Info($"Settings were modified at {now}");

                    Settings.PersistDirtyViewItems();
                    Settings.CreateWritableView();
                }
            }

            // File dialogs can change the process working directory, so it is saved here and put
            // back after the dialog whatever the outcome.
            var startingDirectory = Environment.CurrentDirectory;

            // Set the config for file save dialog
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                // Set the input properties 
                Title = App.LoadResource<string>(ContentResx.LocalSettingsExportDialogTitle),
                FileName = App.LoadResource<string>(ContentResx.LocalSettingsDefaultFileName),
                DefaultExt = App.LoadResource<string>(ContentResx.LocalSettingsDefaultExt),
                Filter = App.LoadResource<string>(ContentResx.LocalSettingsDefaultFileFilter),
                FilterIndex = 0,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
                OverwritePrompt = true
            };

            // The remembered folder replaces the Personal-folder default only if it is non-blank
            // and still exists; otherwise the default silently stays.
            var lastExportImportDirectory = RALTARIOCfg.LastExportImportDirectory;
            if (!string.IsNullOrWhiteSpace(lastExportImportDirectory) && Directory.Exists(lastExportImportDirectory))
            {
                dialog.InitialDirectory = lastExportImportDirectory;
            }

            var status = dialog.ShowDialog(owner);
            if (true == status)
            {
                bool success = false;
                var exportFile = dialog.FileName;
                string exportFilePath = Path.GetDirectoryName(exportFile);
                // Only the folder part is checked; for example, C:\Exports\settings.xml is checked
                // as C:\Exports.
                if (!App.Current.ViewModelLocator.SettingsViewModel.ValidatePath(exportFilePath))
                {
                    ExportPathValidationMessage = App.LoadResource<string>(Loc.LocalizationResources.LocalInaccessibleFolderLocation);
                    success = true;
                    _logger.Error($"Unable to export settings to {exportFile}");
                }
                else
                {
                    ExportPathValidationMessage = string.Empty;
                    try
                    {
                        // The application version is passed along with the file. A false return,
                        // like an exception below, leads to the ApplicationError report.
                        success = Settings.Export(exportFile, App.ApplicationInfo.Version);
                        if (success)
                        {
                            _logger.Info($"Settings last modified at {Settings.General.SettingsModifiedTime} were exported to {exportFile}");

                            // Store last succeeded dir as the new initial dir
                            string directoryPath = Path.GetDirectoryName(exportFile);
                            // Configuration is written only when the folder differs from the
                            // remembered one.
                            if (directoryPath != lastExportImportDirectory)
                            {
                                RALTARIOCfg.LastExportImportDirectory = directoryPath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Attaches the file name to the exception before logging so the log shows
                        // which file failed.
                        ex.Data.Add("Export File", exportFile);
                        _logger.Error(ex.Message, ex);
                    }
                }

                if (!success)
                {
                    _logger.Error($"Unable to export settings to {exportFile}");
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.SettingsExportError, true);
                }
            }

            // Restore working directory
            Environment.CurrentDirectory = startingDirectory;

            settingsView.ShadeUp();
        }

        private void DoImportUserSettings(Torritix_Window owner)
        {
            // Unlike export, import accepts any owner window, not only SettingsView.
            if (owner == null)
            {
                return;
            }

            string warningMessage = App.LoadResource<string>(ContentResx.LocalOverwriteWarningMessage);
            string warningHeading = App.LoadResource<string>(ContentResx.LocalOverwriteWarningHeading);
            var userChoice = Torritix_MessageBox.Show(owner, warningHeading, warningMessage, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
            // Declining returns before shading, so nothing needs to be undone.
            if (userChoice != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            owner.ShadeDown();

            var startingDirectory = Environment.CurrentDirectory;

            // Set the config for file open dialog
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                // Set the input properties 
                Title = App.LoadResource<string>(ContentResx.LocalSettingsImportDialogTitle),
                FileName = App.LoadResource<string>(ContentResx.LocalSettingsDefaultFileName),
                DefaultExt = ".xml",
                Filter = App.LoadResource<string>(ContentResx.LocalSettingsDefaultFileFilter),
                FilterIndex = 0,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
                Multiselect = false
            };

            var lastExportImportDirectory = RALTARIOCfg.LastExportImportDirectory;
            if (!string.IsNullOrWhiteSpace(lastExportImportDirectory) && Directory.Exists(lastExportImportDirectory))
            {
                dialog.InitialDirectory = lastExportImportDirectory;
            }

            var status = dialog.ShowDialog(owner);
            if (true == status)
            {
                bool success = false;
                var importFile = dialog.FileName;
                try
                {
                    // The previous time is kept only for the debug log after a successful import.
                    // Clearing SettingsModifiedTimeChanged next lets the check after import tell
                    // whether the file itself supplied a modified time.
                    string originalModifiedTime = Settings.General.SettingsModifiedTime;

                    // Reset settings modified time changed flag
                    Settings.General.SettingsModifiedTimeChanged = false;
                   
                    // Opened read-only with FileShare.ReadWrite, so a file another process has
                    // open for writing can still be read. The using block closes the file before
                    // the result is examined.
                    using (Stream fileStream = File.Open(importFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        success = Settings.Import(new XmlImporter(fileStream));
                    }

                    if (success)
                    {
                        _logger.Debug("Settings previously modified at " + originalModifiedTime
                            + " were overwritten by settings import");

                        // This is true only if the import set the modified time, because the flag
                        // was cleared just before reading.
                        if (Settings.General.SettingsModifiedTimeChanged)
                        {
                            _logger.Info($"Settings modified at {Settings.General.SettingsModifiedTime} were imported from {importFile}");
                        }
                        else
                        {
                            _logger.Info($"Settings modified at an unknown time were imported from {importFile}");
                        }

                        // Store last succeeded dir as the new initial dir
                        string directoryPath = Path.GetDirectoryName(importFile);
                        if (directoryPath != lastExportImportDirectory)
                        {
                            RALTARIOCfg.LastExportImportDirectory = directoryPath;
                        }

                        // Runs only on success, so the views show the imported values.
                        App.Current.ViewModelLocator.SettingsViewModel.UpdateSettingsViews();
                    }
                }
                catch (Exception ex)
                {
                    ex.Data.Add("Import File", importFile);
                    _logger.Error(ex.Message, ex);
                }

                if (!success)
                {
                    _logger.Error($"Unable to import settings from {importFile}");
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.SettingsExportError, true);
                }
            }

            // Restore working directory
            Environment.CurrentDirectory = startingDirectory;

            owner.ShadeUp();
        }

        /// <summary>
        /// The window argument is ignored.
        /// </summary>
        private bool CanSave(Torritix_Window dialog)
        {
            return CAN_SAVE;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Writes the field directly, so this line raises no change notification for the
            // cleared message.
            _exportPathValidationMessage = string.Empty;
        }

        public string ExportPathValidationMessage
        {
            get
            {
                return _exportPathValidationMessage;
            }

            // Private setter, so only this class changes the message.
            private set
            {
                SetProperty(ref _exportPathValidationMessage, value);
            }
        }
    }
}
