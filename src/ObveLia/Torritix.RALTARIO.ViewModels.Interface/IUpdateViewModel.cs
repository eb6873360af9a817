/*
 * Contract for the update page. It exposes progress, found updates in Critical, Security,
 * Recommended and Optional groups, dock and available lists, status and warning messages, and
 * commands to check, install, restore, retry, cancel, customize and restart. Scan results arrive
 * through DetermineUpdates_Complete as ComponentInfo, and MapComponentInfoList converts
 * TorritixUpdatePackageInfo lists, such as UpdatesFromService, into that form. GetFilterCriteria
 * returns an expression tree that callers can compile or inspect. WarningMessage, UpdateResult,
 * State, Activity, UpdatesFromService and MandatoryFilterTextIsVisible are the settable
 * properties; all other properties are get-only.
 */
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq.Expressions;
using Torritix.Obviria.Update;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IUpdateViewModel : IViewModel, INotifyPropertyChanged
    {
        void Initialize();

        bool AdvancedDriverRestoreIsEnabled { get; }

        string ProgressText { get; }

        string WarningMessage { get; set; }

        List<UpdateComponentViewModel> DockList { get; }

        /// <summary>
        /// The dock group has the same visible, checked and enabled trio as the severity groups,
        /// with DockSelectedMessage and DockCheckedAndVisible as separate read-only members.
        /// </summary>
        bool DockIsChecked { get; }

        bool DockIsVisible { get; }

        bool DockIsEnabled { get; }

        bool AutoRestart { get; }

        string DockSelectedMessage { get; }

        string AuxilaryScanMessages { get; }

        string PrerequisiteMessage { get; }

        string PowerAdapterMessage { get; }

        string PeripheralConnectionMessage { get; }

        string SelfUpdateFoundInfoMessage { get; }

        string SelfUpdatePendingWarningMessage { get; }

        bool IsSystemPowerAdapterConnected { get; }

        List<UpdateComponentViewModel> AvailableUpdates { get; }

        /// <summary>
        /// Progress is given by an indeterminate flag plus a double minimum, maximum and value.
        /// </summary>
        bool ProgressIsIndeterminate { get; }

        double ProgressMinimum { get; }

        double ProgressMaximum { get; }

        double ProgressValue { get; }

        /// <summary>
        /// Critical, Security, Recommended and Optional each have visible, checked and enabled
        /// flags and an UpdateComponentViewModel list. The Optional members are spread further
        /// down, with AutoRestartMessage placed among them.
        /// </summary>
        bool CriticalIsVisible { get; }

        bool CriticalIsChecked { get; }

        bool CriticalIsEnabled { get; }

        List<UpdateComponentViewModel> CriticalList { get; }

        bool SecurityIsVisible { get; }

        bool SecurityIsChecked { get; }

        bool SecurityIsEnabled { get; }

        List<UpdateComponentViewModel> SecurityList { get; }

        bool RecommendedIsVisible { get; }

        bool RecommendedIsChecked { get; }

        bool RecommendedIsEnabled { get; }

        List<UpdateComponentViewModel> RecommendedList { get; }

        bool OptionalIsVisible { get; }

        bool OptionalIsEnabled { get; }

        string AutoRestartMessage { get; }

        bool OptionalIsChecked { get; }

        /// <summary>
        /// This is the type UpdateResultsToTextConverter formats; a null there produces an empty
        /// string.
        /// </summary>
        UpdateResult UpdateResult { get; set; }

        string InstallingStatus { get; }

        GUIUpdateProcessState State { get; set; }

        ActivityState Activity { get; set; }

        List<UpdateComponentViewModel> OptionalList { get; }

        ICommand CheckForUpdatesCommand { get; }

        ICommand AdvancedDriverRestoreCommand { get; }

        ICommand CancelRestoreCommand { get; }

        ICommand RetryDownloadLibraryCommand { get; }

        ICommand DownloadAndInstallCommand { get; }

        ICommand CancelMaintenanceCommand { get; }

        string BIOSRebootWarning { get; }

        ICommand CustomizeCommand { get; }

        ICommand CustomizeCloseCommand { get; }

        bool DockCheckedAndVisible { get; }

        /// <summary>
        /// modelSupported defaults to true and report to null, so a call with only the list passes
        /// those values.
        /// </summary>
        void DetermineUpdates_Complete(List<ComponentInfo> availableUpdates, bool modelSupported = true, string report = null);

        /// <summary>
        /// Maps the update packages to component information.
        /// </summary>
        /// <param name="updateComponentList">TorritixUpdatePackageInfo List.</param>
        /// <returns>ComponentInfo List.</returns>
        List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList);

        /// <summary>
        /// List of updates from updates notify function.
        /// </summary>
        List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

        /// <summary>
        /// Returns the applicable update list.
        /// </summary>
        /// <returns>Filter criteria.</returns>
        Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria();

        /// <summary>
        /// Gets System Restart Command.
        /// </summary>
        ICommand SystemRestartCommand { get; }

        /// <summary>
        /// Gets bool value for Update Operation In-Progress state.
        /// </summary>
        bool IsUpdateOperationInProgress { get; }

        void RefreshViewOnSettingsChanges();


        /// <summary>
        /// Has the same name and shape as the member on IUpdateFilterTabViewModel, but the two are
        /// declared separately.
        /// </summary>
        bool MandatoryFilterTextIsVisible { get; set; }
        void DoExitBlocking();
    }
}
