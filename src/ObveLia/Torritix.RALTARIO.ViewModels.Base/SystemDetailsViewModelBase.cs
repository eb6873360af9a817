/*
 * Shows a list of system detail entries, lets the user export that list as XML, and closes the
 * window, cancelling any running operation. The sort column and direction are read from `DCUCfg`
 * at construction and written back when they change. `GetInventoryData` is an empty virtual hook.
 * Derived classes fill `DetailListing` and drive `IsLoading`, and those two values together decide
 * `IsEmpty`, `IsSystemDetailAvailable` and whether export is allowed. Exporting and closing both
 * take the owning window as their command parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using Microsoft.Win32;
using System.Windows.Input;
using Torritix.Obviria.Logger;
using Torritix.App.Core.ServiceAccessor;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class SystemDetailsViewModelBase : ViewModel, ISystemDetailsViewModel
    {
        #region Commands
        private DelegateCommand<Torritix_Window> _exportCmd;
        public ICommand ExportCommand
        {
            get { return _exportCmd ?? (_exportCmd = new DelegateCommand<Torritix_Window>(DoExport, CanExport)); }
        }
        #endregion
        #region Local variables
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SystemDetailsViewModelBase));
        private List<SystemDetailsEntryItem> _sysDetailsList;
        private string _inventoryFile = string.Empty;
        #endregion

        #region Properties
        /// <summary>
        /// Initialised from the stored configuration, so the grid reopens with the last sort. The
        /// setter writes to configuration only when the value actually changes.
        /// </summary>
        private string _sortValue = DCUCfg.SystemDetailsSortColumn;
        public string SortColumn
        {
            get { return _sortValue; }
            set
            {
                if (_sortValue != value)
                {
                    DCUCfg.SystemDetailsSortColumn = value;
                }
                SetProperty(ref _sortValue, value);
            }
        }
        private ListSortDirection _sortDirection = DCUCfg.SystemDetailsSortDirection;
        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    DCUCfg.SystemDetailsSortDirection = value;
                }
                SetProperty(ref _sortDirection, value);
            }
        }
        /// <summary>
        /// Reports false while loading, so an empty-state view is not shown before data has
        /// arrived. After loading, a null list counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_isLoading)
                {
                  return false;
                }
                else
                {
                   return _sysDetailsList == null ? true : _sysDetailsList.Count == 0;
                }
            }
        }
        public List<SystemDetailsEntryItem> DetailListing
        {
            get { return _sysDetailsList; }
            // Raises change notifications for `IsEmpty` and `IsSystemDetailAvailable` too, because
            // both are computed from this list.
            set { SetProperty(ref _sysDetailsList, value , new string [] {"DetailListing" , "IsEmpty","IsSystemDetailAvailable"}); }
        }

        public bool IsSystemDetailAvailable
        {
            get
            {
                // With a null list the null-conditional comparison is false, so this returns
                // false.
                if (_sysDetailsList?.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            protected set { SetProperty(ref _isLoading, value); }
        }
        private string _systemDetailsExportPathValidationMessage = string.Empty;
        public string SystemDetailsExportPathValidationMessage
        {
            get { return _systemDetailsExportPathValidationMessage; }
            set { SetProperty(ref _systemDetailsExportPathValidationMessage, value); }
        }

        private string _inventoryScanWarningMessage;
        public string InventoryScanWarningMessage
        {
            get { return _inventoryScanWarningMessage; }
            set { SetProperty(ref _inventoryScanWarningMessage, value); }
        }
        private DelegateCommand<Torritix_Window> _systemInformationCloseCmd;
        public ICommand SystemInformationCloseCommand
        {
            get
            {
                return _systemInformationCloseCmd ?? (_systemInformationCloseCmd = new DelegateCommand<Torritix_Window>(CancelICOperation));
            }
        }

        private bool _isExportEnable = true;
        public bool IsExportEnable
        {
            get { return _isExportEnable; }
            set { SetProperty(ref _isExportEnable, value); }
        }

        private bool _isCloseEnable = true;
        public bool IsCloseEnable
        {
            get { return _isCloseEnable; }
            set { SetProperty(ref _isCloseEnable, value); }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public SystemDetailsViewModelBase()
        {
            // Builds the inventory file path under the common application data folder, using the
            // client's relative path and the fixed name `inventory.xml`.
            _inventoryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                ClientInfo.RelativePath, "inventory.xml");
        }
        private bool CanExport(Torritix_Window owner)
        {
            // Export is offered only when there is at least one entry, matching
            // `IsSystemDetailAvailable`.
            return (_sysDetailsList != null) && (_sysDetailsList.Count > 0);
        }
        private void DoExport(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }
            owner.ShadeDown();
            // Captured so the working directory can be restored after the save dialog, which can
            // change it.
            string currentDirectory = Environment.CurrentDirectory;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = App.LoadResource<string>("localSysDetailsExportDialogTitle");
            dialog.FileName = App.LoadResource<string>("localSysDetailsDefaultFileName");
            dialog.DefaultExt = App.LoadResource<string>("localSysDetailsDefaultExt");
            dialog.Filter = App.LoadResource<string>("localSysDetailsDefaultFileFilter");
            dialog.FilterIndex = 0;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            dialog.CheckPathExists = true;
            dialog.OverwritePrompt = true;

            if (dialog.ShowDialog(owner) == true)
            {
                //Change to Directory Path
                string directoryName = Path.GetDirectoryName(dialog.FileName);

                // The target folder is checked through the settings view model before writing. A
                // failure only sets the message and writes nothing.
                if (!App.Current.ViewModelLocator.SettingsViewModel.ValidatePath(directoryName))
                {
                    SystemDetailsExportPathValidationMessage = App.LoadResource<string>("localInaccessibleFolderLocation");
                    
                }
                else
                {
                    SystemDetailsExportPathValidationMessage = string.Empty;
                    //Do export 
                    try
                    {   
                      // `ExportInventory` catches and logs its own errors, so a failed write there
                      // does not reach the catch below.
                      ExportInventory(dialog.FileName);
                      App.LoadResource<string>("localSysDetailsExport");                          
                    }
                    catch (Exception ex)
                    {
                        ex.Data.Add("TargetFile", dialog.FileName);
                        _logger.Error("Exception Occurred.",ex);
                    }
                }
            }
            // Change it back to previous directory.
            Environment.CurrentDirectory = currentDirectory;
            owner.ShadeUp();
        }

        private void ExportInventory(string exportFilePath)
        { 
            try
            {
                // Serializes the current `DetailListing` as XML into the chosen file, overwriting
                // it. The dialog has already confirmed the overwrite.
                XmlSerializer serializer = new XmlSerializer(typeof(List<SystemDetailsEntryItem>));
                using (TextWriter writer = new StreamWriter(exportFilePath))
                {
                     serializer.Serialize(writer, DetailListing);
                }
                _logger.Info("File exported successfully.");
            }
            catch(Exception ex)
            {
                _logger.Error("Exception Occurred.",ex);
            }
        }

        /// <summary>
        /// Does nothing here. Derived classes are expected to load the entries into `DetailListing`
        /// and to manage `IsLoading` while doing so.
        /// </summary>
        public virtual void GetInventoryData()
        {
        }

        private async void CancelICOperation(Torritix_Window dialog)
        {
            try
            {
                // Only a load in progress needs cancelling. Otherwise the window is just closed.
                if (_isLoading )
                {
                    // Both buttons are disabled before the awaited cancel, so neither export nor a
                    // second close can run while the cancel request is in flight.
                    IsCloseEnable = false;
                    IsExportEnable = false;
                    _isLoading = false;
                    // Sends the cancel request to the update client through a client task and
                    // awaits it before closing. A failure is logged and the window still closes.
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask((UpdateClient T) =>
                    {
                        T.CancelCurrentOperation();
                    });
                }
            }
            catch (Exception ex)
            {
                IsLoading = false;
                _logger.Error(ex.Message, ex);
            }
            // Reached whether or not cancellation ran or failed.
            CloseSystemInformationWindow(dialog);
        }
        
        private void CloseSystemInformationWindow(Torritix_Window dialog)
        {
            if (dialog != null)
            {
                // Re-enables both buttons before closing, so the next time this view model is
                // shown it starts in a usable state.
                IsCloseEnable = true;
                IsExportEnable = true;
                dialog.DialogResult = true;
                dialog.Close();
            }
        }
    }
}
