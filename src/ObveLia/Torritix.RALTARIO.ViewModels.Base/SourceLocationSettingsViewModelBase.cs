/*
 * Backs the settings page that lists catalog source locations and lets the user add, remove and
 * reorder them. The persisted list in `Settings.General.CustomCatalogPaths` is the source of
 * truth. Reading `Locations` rebuilds `_locationsList` from it, and every edit rewrites the whole
 * array through `SaveCatalogList`. A path typed or browsed into `CustomCatalogPath` is checked by
 * `ValidateCustomCatalogTextEntry`, which writes the reason for any rejection into
 * `CatalogPathValidationMessage`. Changes to the watched properties are re-validated through this
 * class's own `PropertyChanged` handler, which a flag keeps from re-entering itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Utilities;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Clarity.MVVM;
using Microsoft.Win32;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Extensions;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Each location row is a `LocationItem` whose delete and move commands call back into this
    /// class with the row's `Id`. The handlers find rows by `Id` and by `Order`, so both must stay
    /// consistent with the list position.
    /// </summary>
    public class SourceLocationSettingsViewModelBase : ViewModel, ISourceLocationSettingsViewModel
    {
        #region Public Properties

        public string[] CatalogsPath
        {
            get { return Settings.General.CustomCatalogPaths; }
            // Writes go through `UpdateViewSetting`, so assigning a new array both persists it and
            // leads to a rebuild of `Locations` on the next read.
            set { UpdateViewSetting(() => Settings.General.CustomCatalogPaths = value); }
        }

        public bool IsAddNewCatalogEnabled
        {
            // Reuses the same shared enabled check as the two `IsEnable*` properties below. When
            // it returns false, `LoadCatalogs` hides every row button and both add commands are
            // disabled.
            get { return Common.IsControlEnabled(); }
        }

        private ObservableCollection<LocationItem> _locationsList = new ObservableCollection<LocationItem>();

        public ObservableCollection<LocationItem> Locations
        {
            get
            {
                // Every read discards the current rows and rebuilds them from settings, so any row
                // state not saved through `SaveCatalogList` is lost on the next binding refresh.
                LoadCatalogs();
                return _locationsList;
            }
        }

        private string _customCatalogPath = string.Empty;
        public string CustomCatalogPath
        {
            get { return _customCatalogPath; }
            set { SetProperty(ref _customCatalogPath, value); }
        }

        private string _catalogPathValidationMessage = string.Empty;
        public string CatalogPathValidationMessage
        {
            get { return _catalogPathValidationMessage; }
            private set { SetProperty(ref _catalogPathValidationMessage, value); }
        }

        public bool IsEnableDefaultTorritixCatalog
        {
            get { return Common.IsControlEnabled(); }
        }

        public bool IsEnableCatalogXML
        {
            get { return Common.IsControlEnabled(); }
        }

        public bool EnableDefaultTorritixCatalog
        {
            // The cast assumes the stored setting value is a bool.
            get { return (bool)Settings.General.EnableDefaultTorritixCatalog; }
            set { UpdateViewSetting(() => Settings.General.EnableDefaultTorritixCatalog = value); }
        }

        public bool EnableCatalogXML
        {
            get { return (bool)Settings.General.EnableCatalogXML; }
            set { UpdateViewSetting(() => Settings.General.EnableCatalogXML = value); }
        }

        public SourceLocationSettingsViewModelBase()
        {
            // Routes this object's own change notifications into validation, so a new path or list
            // is checked without the setters calling validation themselves.
            PropertyChanged += new PropertyChangedEventHandler(SourceLocationSettingsViewModelBase_PropertyChanged);
        }
        public override void OnNewSession()
        {
            base.OnNewSession();
            // Clears any leftover input from a previous session, then recomputes the message,
            // which can still report that no catalog is configured.
            CustomCatalogPath = string.Empty;
            ValidateCatalogLocation();
        }

        #endregion


        #region Commands

        private DelegateCommand _addNewCatalogCmd;
        public ICommand AddNewCatalogCommand
        {
            get
            {
                if (_addNewCatalogCmd == null)
                {
                    // `CanAddNewCatalog` gates the command on the same enabled check that hides
                    // the row buttons.
                    _addNewCatalogCmd = new DelegateCommand(DoAddNewCatalog, CanAddNewCatalog);
                }
                return _addNewCatalogCmd;
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Re-entrancy guard for the `PropertyChanged` handler. Setting `CustomCatalogPath` or the
        /// validation message inside the handler raises `PropertyChanged` again.
        /// </summary>
        bool _inPropertyChangeHandler = false;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SourceLocationSettingsViewModelBase));
        public static char[] invalidPathChars = Path.GetInvalidPathChars();
        public static char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        #endregion

        #region Private members

        private DelegateCommand<Torritix_Window> _browseForCatalogCommand;
        public ICommand BrowseForCatalogCommand
        {
            get
            {
                if (_browseForCatalogCommand == null)
                {
                    // Takes the owning window as the command parameter so the file dialog can be
                    // modal to it and the window can be shaded while it is open.
                    _browseForCatalogCommand = new DelegateCommand<Torritix_Window>(BrowseForCatalogLocation, CanBrowseForCatalog);
                }
                return _browseForCatalogCommand;
            }
        }

        /// <summary>
        /// Static, so the flag is shared by every instance and stays set after this view model is
        /// gone. `DeleteCatalogButton_Click` sets it to true, and other code is expected to read
        /// and reset it.
        /// </summary>
        private static bool _isCustomCatalogModified = false;
        public static bool IsCustomCatalogModified
        {
            get { return _isCustomCatalogModified; }
            set { _isCustomCatalogModified = value; }
        }
        /// <summary>
        /// Load Catalogs from the path in the setting and add them to LocationList.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Replace(System.String,System.String)", Justification = "ReSharper check issue")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "ReSharper check issue")]
        private void LoadCatalogs()
        {
            // Rows are rebuilt from scratch, with `Order` set 1-based from the position in the
            // stored array. For example, three stored paths get orders 1, 2 and 3.
            _locationsList.Clear();
            List<string> catalogsList = new List<string>(CatalogsPath);
            // Read once before the loop so every row is built from the same enabled state.
            bool isAddRemoveButtonEnabled = IsAddNewCatalogEnabled;
            for (int loop = 0; loop < catalogsList.Count; loop++)
            {
                LocationItem newLocation = new LocationItem()
                {
                    Order = loop + 1,
                    DeleteButtonCommand = new DelegateCommand<int>(DeleteCatalogButton_Click),
                    MoveDownButtonCommand = new DelegateCommand<int>(MoveCatalogDownButton_Click),
                    MoveUpButtonCommand = new DelegateCommand<int>(MoveCatalogUpButton_Click)
                };

                // The `$TORRITIX$` token marks the built-in download site. It is shown with
                // localized text rather than the raw token, and it cannot be deleted.
                // `SaveCatalogList` writes the token back.
                if (catalogsList[loop].ToUpper() == "$TORRITIX$")
                {
                    newLocation.Text = App.LoadResource<string>("localTorritixDownloadSite");
                    newLocation.Torritix = true;
                    newLocation.DeleteButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    newLocation.Text = catalogsList[loop];
                }
                // The first row cannot move up and the last row cannot move down. With a single
                // path, both arrows are hidden.
                if (loop <= 0)
                {
                    newLocation.MoveUpButtonVisibility = Visibility.Hidden;
                }
                if (loop == catalogsList.Count - 1)
                {
                    newLocation.MoveDownButtonVisibility = Visibility.Hidden;
                }
                // When editing is disabled, all three buttons are hidden regardless of position or
                // whether the row is the built-in entry.
                if (isAddRemoveButtonEnabled == false)
                {
                    newLocation.MoveDownButtonVisibility = Visibility.Hidden;
                    newLocation.MoveUpButtonVisibility = Visibility.Hidden;
                    newLocation.DeleteButtonVisibility = Visibility.Hidden;
                }
                _locationsList.Add(newLocation);
            }
        }
        /// <summary>
        /// MoveDown button on click event handler.
        /// </summary>
        private void MoveCatalogDownButton_Click(int id)
        {
            // Both indices default to 0. If no row has this `Id`, or no row has the next `Order`,
            // the swap involves row 0.
            int selectedLocationIndex = 0;
            int tragetLocationIndex = 0;
            for (int i = 0; i < _locationsList.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    selectedLocationIndex = i;
                    break;
                }
            }
            for (int i = 0; i < _locationsList.Count; i++)
            {
                // The target is the row whose `Order` is one greater. For example, a row with
                // `Order` 2 swaps with the row with `Order` 3.
                if (_locationsList[i].Order == _locationsList[selectedLocationIndex].Order + 1)
                {
                    tragetLocationIndex = i;
                    break;
                }
            }

            // Only `Text`, the `Torritix` flag and the delete button's visibility are swapped.
            // `Order`, `Id` and the move-arrow visibilities stay with the row position, so the
            // arrows remain correct for first and last.
            string tempString = _locationsList[selectedLocationIndex].Text;

            _locationsList[selectedLocationIndex].Text = _locationsList[tragetLocationIndex].Text;
            _locationsList[tragetLocationIndex].Text = tempString;

            bool tempBoolean = _locationsList[selectedLocationIndex].Torritix;
            _locationsList[selectedLocationIndex].Torritix = _locationsList[tragetLocationIndex].Torritix;
            _locationsList[tragetLocationIndex].Torritix = tempBoolean;
            
            Visibility tempVisibility = _locationsList[selectedLocationIndex].DeleteButtonVisibility;
            _locationsList[selectedLocationIndex].DeleteButtonVisibility = _locationsList[tragetLocationIndex].DeleteButtonVisibility;
            _locationsList[tragetLocationIndex].DeleteButtonVisibility = tempVisibility;

            try
            {
                // Persisting rewrites the whole list from the current row order and clears
                // `CustomCatalogPath`.
                SaveCatalogList();
            }
            catch (Exception ex)
            {
                // Failures are caught here. The action and row details are attached to the
                // exception's `Data`, and the method returns normally.
                ex.Data.Add("Action", "MoveDown");
                ex.Data.Add("Item", _locationsList[selectedLocationIndex].Text);
                ex.Data.Add("Torritix", _locationsList[selectedLocationIndex].Torritix.ToString());
            }
        }
        /// <summary>
        /// MoveUp button on click event handler.
        /// </summary>
        private void MoveCatalogUpButton_Click(int id)
        {
            int selectedLocationIndex = 0;
            int tragetLocationIndex = 0;
            for (int i = 0; i < _locationsList.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    // The clicked row is the target here. The row one `Order` above it is found
                    // next, and the two exchange content, mirroring the move-down handler.
                    tragetLocationIndex = i;
                    break;
                }
            }
            for (int i = 0; i < _locationsList.Count; i++)
            {
                // For example, clicking the row with `Order` 3 swaps it with the row with `Order`
                // 2.
                if (_locationsList[i].Order == _locationsList[tragetLocationIndex].Order - 1)
                {
                    selectedLocationIndex = i;
                    break;
                }
            }

            string tempString = _locationsList[selectedLocationIndex].Text;

            _locationsList[selectedLocationIndex].Text = _locationsList[tragetLocationIndex].Text;
            _locationsList[tragetLocationIndex].Text = tempString;

            bool tempBoolean = _locationsList[selectedLocationIndex].Torritix;
            _locationsList[selectedLocationIndex].Torritix = _locationsList[tragetLocationIndex].Torritix;
            _locationsList[tragetLocationIndex].Torritix = tempBoolean;
            
            Visibility tempVisibility = _locationsList[selectedLocationIndex].DeleteButtonVisibility;
            _locationsList[selectedLocationIndex].DeleteButtonVisibility = _locationsList[tragetLocationIndex].DeleteButtonVisibility;
            _locationsList[tragetLocationIndex].DeleteButtonVisibility = tempVisibility;

            try
            {
                SaveCatalogList();
            }
            catch (Exception ex)
            {
                ex.Data.Add("Action", "MoveUp");
                ex.Data.Add("Item", _locationsList[tragetLocationIndex].Text);
                ex.Data.Add("Torritix", _locationsList[selectedLocationIndex].Torritix.ToString());
            }
        }
        /// <summary>
        /// Delete button on click event handler.
        /// </summary>
        private void DeleteCatalogButton_Click(int id)
        {
            // Stays empty if no row has this `Id`. The list is then renumbered and saved
            // unchanged.
            string catalogName = string.Empty;
            for (int i = 0; i < _locationsList.Count; i++)
            {
                if (_locationsList[i].Id == id)
                {
                    catalogName = _locationsList[i].Text;
                    // The name is captured before removal so the catch block below can report it.
                    _locationsList.RemoveAt(i);
                    break;
                }
            }
            // After removal, every remaining row gets a contiguous 1-based `Order`, and its move
            // arrows are recomputed for its new position. Deleting the middle of three rows leaves
            // orders 1 and 2, with the up arrow hidden on the first and the down arrow hidden on
            // the second.
            for (int i = 0; i < _locationsList.Count; i++)
            {
                _locationsList[i].Order = i + 1;
                if (i == 0)
                {
                    _locationsList[i].MoveUpButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    _locationsList[i].MoveUpButtonVisibility = Visibility.Visible;
                }
                if (i == _locationsList.Count - 1)
                {
                    _locationsList[i].MoveDownButtonVisibility = Visibility.Hidden;
                }
                else
                {
                    _locationsList[i].MoveDownButtonVisibility = Visibility.Visible;
                }
            }
            try
            {
                SaveCatalogList();
                // Re-validated because removing the last custom path while the default catalog is
                // disabled must bring back the no-catalog message.
                ValidateCatalogLocation();
                _isCustomCatalogModified = true;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Action", "Delete");
                ex.Data.Add("Item", catalogName);
            }
        }

        /// <summary>
        /// Clear path and any related validation messages
        /// </summary>
        private void SourceLocationSettingsViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_inPropertyChangeHandler)
            {
                return;
            }

            _inPropertyChangeHandler = true;
            string propertyName = e.PropertyName;
            // An empty or null property name signals that all properties changed, which is treated
            // as a reset of the typed path.
            if (string.IsNullOrEmpty(propertyName))
            {
                CustomCatalogPath = string.Empty;
            }
            // Only the properties that affect validity trigger validation, and validating may set
            // `CatalogPathValidationMessage`. The guard flag stops that change from re-entering
            // this handler.
            if (string.IsNullOrEmpty(propertyName) || propertyName.Equals("EnableDefaultTorritixCatalog") || propertyName.Equals("CatalogsPath") || propertyName.Equals("CustomCatalogPath"))
            {
                ValidateCatalogLocation();
            }
            _inPropertyChangeHandler = false;
        }

        public bool ValidateCatalogLocation()
        {
            // There must be at least one source, either the built-in catalog or one custom path.
            // With the default catalog disabled and an empty path array, validation fails
            // regardless of the typed path.
            if ((!EnableDefaultTorritixCatalog) && (CatalogsPath.Length == 0))
            {
                CatalogPathValidationMessage = App.LoadResource<string>("localNoCatalogFound");
                return false;
            }
            //Validate both Text Type and URI
            if (ValidateCustomCatalogTextEntry() == false)
            {
                return false;
            }   
            // Cleared only after both checks pass. The failure branches leave their own message in
            // place.
            CatalogPathValidationMessage = string.Empty;
            return true;
        }
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Replace(System.String,System.String)", Justification = "ReSharper check issue")]
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToUpper", Justification = "ReSharper check issue")]
        public bool ValidateCustomCatalogTextEntry()
        {
            // An empty entry counts as valid, so nothing below runs when the box is blank.
            if (CustomCatalogPath.Length > 0)
            {
                //Catalog location limit (5) exceeded.
                if (CatalogsPath.Length >= 5)
                {
                    // At most five locations can be stored. Once five are present, any non-empty
                    // entry is rejected before its content is looked at.
                    CatalogPathValidationMessage = App.LoadResource<string>("localCatalogLocationLimitExceededMessage");
                    return false;
                }
                //Check for URI first because a valid URI will fail other checks
                if (UserSettingsHelperUtility.CheckIfPathIsHostedURI(CustomCatalogPath))
                {
                    // A hosted URI is accepted as soon as it is recognised, skipping the file
                    // checks entirely.
                    return true;
                }

                // Verify Path and file type (should be a zip or catalog file)
                string catalogFileContainingDir;
                FilePathUtility.PathValidationResult returnCode;

                // The allowed extensions depend on the XML setting: `.cab` only when it is off,
                // and `.xml` or `.cab` when it is on. The file dialog filter in
                // `BrowseForCatalogLocation` follows the same setting.
                if ((bool)Settings.General.EnableCatalogXML == false)
                {
                    returnCode = FilePathUtility.ValidateFilePath(CustomCatalogPath, out catalogFileContainingDir, false, new[] { ".cab" }, true, true);
                }
                else
                {
                    returnCode = FilePathUtility.ValidateFilePath(CustomCatalogPath, out catalogFileContainingDir, false, new[] { ".xml", ".cab" }, true, true );
                }

                // Checked before the `switch` so an inaccessible folder gets its own message
                // rather than the generic invalid-path one from the default case.
                if (returnCode == FilePathUtility.PathValidationResult.InaccessibleFolder)
                {
                    CatalogPathValidationMessage = App.LoadResource<string>("localInaccessibleFolderLocation");
                    return false;
                }
                            
                switch (returnCode)
                {
                    // Even when `ValidateFilePath` reports success, the text must still pass the
                    // file-name, extension, `Uri` and spacing checks below.
                    case FilePathUtility.PathValidationResult.Success:
                        {
                            // Detect input errors like |,*,?,//
                            string catalogFileName = Path.GetFileNameWithoutExtension(CustomCatalogPath);
                            //Catalog file parameter is mandatory and must end with .xml or .cab
                            if (string.IsNullOrWhiteSpace(catalogFileName) ||
                                (!CustomCatalogPath.ToLower().EndsWith(".xml", StringComparison.Ordinal) && !CustomCatalogPath.ToLower().EndsWith(".cab", StringComparison.Ordinal)))
                            {
                                CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                                return false;
                            }
                            // Invalid filename chars
                            
                            if (invalidFileNameChars.Any(x => catalogFileName.Contains(x)))
                            {
                                // Show Path is invalid
                                CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                                return false;
                            }
                            
                           // Constructing a `Uri` throws for text it cannot parse, and that
                           // exception is used as the failure signal. The created object is not
                           // used.
                           try {
                                var foo = new Uri(CustomCatalogPath);
                            } catch (Exception ex) {
                                CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                                return false;
                            } 

                            // Check bytewise instead of .Replace(' ', '\'), as this allows a single bytewise iteration as opposed to two passes

                            var strBytes = Encoding.ASCII.GetBytes(CustomCatalogPath);
                            var spacingIssue = false;

                            // Stops one short of the end because each step compares a byte with
                            // the next one. For example, `C:\a \b.cab` fails, because a space sits
                            // directly before a backslash.
                            for (var i = 0; i < strBytes.Length - 1; i++)
                            {

                                if ((strBytes[i] == 92 && strBytes[i + 1] == 32) || (strBytes[i] == 32 && strBytes[i + 1] == 92))
                                {
                                    spacingIssue = true;
                                    break;
                                }
                            }
                            if (spacingIssue)
                            {
                                CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                                return false;
                            }
                            break;
                        }                     

                    default:
                    {
                        CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathInvalidMessage");
                        return false;
                    }
                }
            }
            return true;
        }

        private bool CanAddNewCatalog()
        {
            return IsAddNewCatalogEnabled;
        }
        private bool CanBrowseForCatalog(Torritix_Window owner)
        {
            return IsAddNewCatalogEnabled;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.IO.Directory.CreateDirectory(System.String)", Justification = "DevDiv 529925")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Uri", Justification = "DevDiv 700713")]
        private void BrowseForCatalogLocation(Torritix_Window owner)
        {
            // Without an owner window there is nothing to shade or parent the dialog to, so the
            // command does nothing.
            if (owner == null)
            {
                return;
            }
            owner.ShadeDown();
            // The file dialog can change the process working directory, so the directory is
            // captured here and restored after the dialog closes.
            string currentDirectory = Environment.CurrentDirectory;
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = App.LoadResource<string>("localBrowseCatalogDialogTitle"),
                FileName = string.Empty,
                DefaultExt = App.LoadResource<string>("localCatalogDefaultExt"),
                Filter = !(bool)Settings.General.EnableCatalogXML ? App.LoadResource<string>("localCatalogDefaultFileFilterForCab") : App.LoadResource<string>("localCatalogDefaultFileFilter"),
                FilterIndex = 0,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckPathExists = true,
                Multiselect = false
            };
            // `ShowDialog` returns a nullable bool. Only an explicit true (OK) takes the chosen
            // file.
            if (dialog.ShowDialog(owner) == true)
            {
                try
                {
                    // Setting the path raises `PropertyChanged`, which runs validation. The path
                    // is not added to the list until `AddNewCatalogCommand` runs.
                    CustomCatalogPath = dialog.FileName;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("CatalogPath", dialog.FileName);
                }
            }
            // Change it back to previous directory.
            Environment.CurrentDirectory = currentDirectory;
            // Un-shades the owner only after the working directory has been restored, on both the
            // OK and cancel paths.
            owner.ShadeUp();
        }
        /// <summary>
        /// Save all catalogs in the LocationList to setting.
        /// </summary>
        private void SaveCatalogList()
        {
            string[] catalogList = new string[_locationsList.Count];
            for (int loop = 0; loop < _locationsList.Count; loop++)
            {
                // Built-in rows are written back as the `$TORRITIX$` token, not as their localized
                // display text, so `LoadCatalogs` can recognise them again.
                if (_locationsList[loop].Torritix == true)
                {
                    catalogList[loop] = "$TORRITIX$";
                }
                else
                {
                    catalogList[loop] = _locationsList[loop].Text;
                }
            }

            // Assigning the property persists the new order.
            CatalogsPath = catalogList;
            // Clearing the typed path raises `PropertyChanged`, which re-runs validation against
            // the new list.
            CustomCatalogPath = string.Empty;
        }

        /// <summary>
        /// Add given catalog path to location list and save to setting.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "newLocation", Justification = "ReSharper check issue")]
        private void AddToCatalogList(string filePath)
        {
            // Duplicates are rejected with an exact, case-sensitive comparison against the stored
            // paths. Paths that differ only in letter case are both kept.
            foreach (string tmp in CatalogsPath)
            {
                if (string.Equals(tmp, filePath))
                {
                    CatalogPathValidationMessage = App.LoadResource<string>("localCatalogPathDuplicateMessage");
                    return;
                }
            }

            // New entries go to the top of the list, so the up arrow is hidden. The down arrow is
            // shown only if other stored paths exist below it.
            LocationItem newLocation = new LocationItem()
            {
                Text = filePath,
                DeleteButtonCommand = new DelegateCommand<int>(DeleteCatalogButton_Click),
                MoveDownButtonCommand = new DelegateCommand<int>(MoveCatalogDownButton_Click),
                MoveUpButtonCommand = new DelegateCommand<int>(MoveCatalogUpButton_Click),
                MoveUpButtonVisibility = Visibility.Hidden,
                MoveDownButtonVisibility = ((CatalogsPath.Length == 0) ? Visibility.Hidden : Visibility.Visible)
            };// newlocation hould not be dispose here as it is a part of location list

            // The previous first row moves to second place, so its up arrow becomes visible.
            if (_locationsList.Count > 0)
            {
                _locationsList[0].MoveUpButtonVisibility = Visibility.Visible;
            }
            _locationsList.Insert(0, newLocation);
            // Renumbering after the insert keeps `Order` equal to position plus one. For example,
            // adding C to [A, B] gives C=1, A=2, B=3.
            for (int loop = 0; loop < _locationsList.Count; loop++)
            {
                _locationsList[loop].Order = loop + 1;
            }
            // Saves the new list and clears the typed path.
            SaveCatalogList();
        }

        // Add new catalog to the list in the UI
        private void DoAddNewCatalog()
        {
            try
            {
                if (string.IsNullOrEmpty(CustomCatalogPath))
                {
                    _logger.Info("Custom catalog source : Empty String");
                }
                else
                {
                    // Validation runs again here, so a command invoked directly still honours the
                    // five-location limit and the path rules. Rejections leave their reason in
                    // `CatalogPathValidationMessage`.
                    if (ValidateCustomCatalogTextEntry())
                    {
                        AddToCatalogList(CustomCatalogPath);
                        _logger.Info("Added custom catalog source : " + CustomCatalogPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // The attempted path is stored in the exception's `Source` before logging, so the
                // log shows which entry failed.
                ex.Source = CustomCatalogPath;
                _logger.Error(ex.Message, ex);
            }
        }

        #endregion
    }
}
