/*
 * Holds the advanced driver restore settings: the enable flag, the IsCabSourceTorritix choice, and
 * a custom driver library path. All three are read from and written to
 * Settings.AdvancedDriverRestore through UpdateViewSetting. A PropertyChanged subscription made in
 * the constructor reruns ValidateAdr when any of the three changes or when all properties are
 * reported as changed. A new session also validates once more. ValidateAdr puts its result in
 * DriverLibraryLocationValidationMessage, where an empty string means valid, and the browse
 * command lets the user pick a .cab or .exe file as the path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Resources;
using Loc = Torritix.GUI.Core.Resources.Localization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class AdvancedDriverRestoreSettingsViewModelBase : ViewModel, IAdvancedDriverRestoreSettingsViewModel, IViewModel
    {
        /// <summary>
        /// These are the only extensions the browse dialog accepts, compared ignoring case; any
        /// other extension gets a message box instead.
        /// </summary>
        private const string CAB_EXTENSION = ".cab";
        private const string DUP_EXTENSION = ".exe";

        private string _driverLibraryLocationValidationMessage;
        private DelegateCommand<Torritix_Window> _browseCabPath;
        private readonly Asimov.Logger.ILog _logger = Asimov.Logger.LogManager.GetLogger(typeof(AdvancedDriverRestoreSettingsViewModelBase));
        /// <summary>
        /// Empty when the current settings pass ValidateAdr, otherwise a localized warning. The
        /// PropertyChanged handler ignores changes to it.
        /// </summary>
        public string DriverLibraryLocationValidationMessage
        {
            get
            {
                return _driverLibraryLocationValidationMessage;
            }

            set
            {
                SetProperty(ref _driverLibraryLocationValidationMessage, value, nameof(DriverLibraryLocationValidationMessage));
            }
        }

        public bool IsAdvancedDriverRestoreEnabled
        {
            get
            {
                return Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            }

            set
            {
                // Writes go to the settings view rather than to a field of this class, and the
                // getter reads the same place back.
                UpdateViewSetting(() => Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = value);
            }
        }

        /// <summary>
        /// Both availability flags use the same Common.IsControlEnabled check. The browse command's
        /// availability follows IsCabSourceTorritixEnabled.
        /// </summary>
        public bool IsFeatureAvailableEnabled => Common.IsControlEnabled();

        public bool IsCabSourceTorritix
        {
            get
            {
                return Settings.AdvancedDriverRestore.IsCabSourceTorritix;
            }

            set
            {
                UpdateViewSetting(() => Settings.AdvancedDriverRestore.IsCabSourceTorritix = value);
            }
        }

        public string CabPath
        {
            get
            {
                return Settings.AdvancedDriverRestore.CabPath;
            }

            set
            {
                UpdateViewSetting(() => Settings.AdvancedDriverRestore.CabPath = value);
            }
        }

        public bool IsCabSourceTorritixEnabled => Common.IsControlEnabled();

        public AdvancedDriverRestoreSettingsViewModelBase()
            : base()
        {
            // Subscribes to its own change notifications so that validation follows edits to the
            // source choice, the enable flag and the path.
            PropertyChanged += AdvancedDriverRestoreSettingsViewModelBase_PropertyChanged;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Runs after the base session setup, so the message matches the settings as they stand
            // for the new session.
            ValidateAdr();
        }

        #region BrowseCabFilePathCommand

        public ICommand BrowseCabFilePathCommand
        {
            get
            {
                if (_browseCabPath == null)
                {
                    _browseCabPath = new DelegateCommand<Torritix_Window>(DoBrowseCabFilePath, CanBrowseCabFilePath);
                }

                return _browseCabPath;
            }
        }

        /// <summary>
        /// On Browse button click - Open and close the File Open dialog
        /// </summary>
        private void DoBrowseCabFilePath(Torritix_Window owner)
        {
            // Without an owner window there is nothing to shade or to parent the dialog to, so the
            // command does nothing.
            if (owner == null)
            {
                return;
            }

            // dim the owner window while browsing for folders
            owner.ShadeDown();

            #region File Open dialog
            // Set the config for file open dialog
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                // Set the input properties 
                Title = App.LoadResource<string>("localBrowseCabDialogTitle"),
                FileName = string.Empty,
                DefaultExt = App.LoadResource<string>("localCabDefaultExt"),
                Filter = App.LoadResource<string>("localCabDefaultFileFilter"),
                FilterIndex = 0,
                InitialDirectory = RALTARIOCfg.MyDocumentsPath,
                CheckPathExists = true,
                Multiselect = false
            };

            // Invoke the browse dialog
            var status = dialog.ShowDialog(owner);
            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // chosen. Cancel or null leaves CabPath unchanged.
            if (true == status)
            {
                try
                {
                    // Example: "D:\Drivers\pack.CAB" gives ".CAB", which matches CAB_EXTENSION
                    // ignoring case and is stored. "pack.zip" matches neither constant, so the
                    // warning appears and the old path is kept.
                    string ext = Path.GetExtension(dialog.FileName);
                    bool isCabFile = ext.Equals(CAB_EXTENSION, StringComparison.OrdinalIgnoreCase);
                    bool isDupFile = ext.Equals(DUP_EXTENSION, StringComparison.OrdinalIgnoreCase);
                    if (isCabFile || isDupFile)
                    {
                        CabPath = dialog.FileName;
                    }
                    else
                    {
                        // Display the warning message
                        Torritix_MessageBox.Show("AdvancedDriverRestoreSettings", App.LoadResource<string>("localCatalogCabFileValidationMessage"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while checking or storing the chosen file becomes the
                    // invalid-location message plus a log entry, instead of escaping the command.
                    this.DriverLibraryLocationValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                    _logger.Error("Exception Occurred.", ex);
                }
            }
            // Undoes the ShadeDown above whether the dialog was accepted, cancelled or the file
            // was rejected.
            owner.ShadeUp();
            #endregion
        }

        /// <summary>
        /// Availability depends only on the control-enabled check, not on the current value of
        /// IsCabSourceTorritix.
        /// </summary>
        private bool CanBrowseCabFilePath(Torritix_Window owner)
        {
            return IsCabSourceTorritixEnabled;
        }
        #endregion

        private void AdvancedDriverRestoreSettingsViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;

            // avoid recursive validation
            if (nameof(DriverLibraryLocationValidationMessage).Equals(propertyName))
            {
                // ValidateAdr sets this property, so reacting to its change here would call
                // validation again from inside validation.
                return;
            }

            // A null or empty property name means every property changed, so it also triggers
            // validation; changes to other properties are ignored.
            if (string.IsNullOrEmpty(propertyName)
            || nameof(IsCabSourceTorritix).Equals(propertyName)
            || nameof(IsAdvancedDriverRestoreEnabled).Equals(propertyName)
            || nameof(CabPath).Equals(propertyName))
            {
                ValidateAdr();
            }
        }

        /// <summary>
        /// Returns true when no warning is set. Only the combination of a custom source
        /// (IsCabSourceTorritix false) and the feature enabled is checked; any other combination
        /// clears the message and returns true.
        /// </summary>
        public bool ValidateAdr()
        {
            // Clearing first keeps an old warning from outliving a change that made it irrelevant.
            DriverLibraryLocationValidationMessage = string.Empty;
            if (!IsCabSourceTorritix && IsAdvancedDriverRestoreEnabled)
            {
                // Example: with the feature on, a custom source and an empty CabPath, the result
                // is the not-selected warning and false. A non-empty path goes to FilePathUtility,
                // and any result other than Valid gives the invalid-location warning.
                if (string.IsNullOrEmpty(CabPath))
                {
                    DriverLibraryLocationValidationMessage = App.LoadResource<string>("localDriverLibraryLocationNotSelectedWarning");
                }
                else
                {
                    string reason;
                    // The reason text is discarded; only the Valid or not-Valid outcome matters.
                    bool validPath = FilePathUtility.ValidateFilePath(CabPath, out reason, false, "", true, true) == FilePathUtility.PathValidationResult.Valid;
                    if (!validPath)
                    {
                        DriverLibraryLocationValidationMessage = App.LoadResource<string>("localInvalidDriverLibraryLocationWarning");
                    }
                }
            }

            return string.IsNullOrEmpty(DriverLibraryLocationValidationMessage);
        }
    }
}
