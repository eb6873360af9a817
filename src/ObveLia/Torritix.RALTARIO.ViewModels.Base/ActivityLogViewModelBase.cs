/*
 * Backs an activity log view whose sort column, sort direction and date range start from stored
 * configuration and are written back to it whenever they change. Changing the date range reloads
 * the log. Loading and exporting go through the virtual LoadData and DoExport hooks, which do
 * nothing here, so LogDetail and ExportDetail hold entries only when an override fills them or
 * their setters are used. Both lists are loaded lazily on first read. The export command is
 * enabled only while the view list holds at least one entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using GuiConst = Torritix.GUI.Core.Constants;
using Loc = Torritix.GUI.Core.Resources.Localization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class ActivityLogViewModelBase : ViewModel, IActivityLogViewModel, IViewModel
    {
        /// <summary>
        /// The sort and range values are read from configuration once, when the instance is
        /// created; after that, the setters copy changes back into configuration.
        /// </summary>
        private string _sortValue = RALTARIOCfg.ActivityLogSortColumn;
        private ListSortDirection _sortDirection = RALTARIOCfg.ActivityLogSortDirection;
        /// <summary>
        /// Keeps the range as a raw int so that any stored number is held as is; LogDateRangeValue
        /// maps it back to an option.
        /// </summary>
        private int _logViewLastDays = RALTARIOCfg.ActivityLogDateRangeValue;
        private List<LogEntryItem> _logData;
        private List<LogEntryItem> _exportData;
        private DelegateCommand<Torritix_Window> _exportCommand;
        private string _activityExportPathValidationMessage = string.Empty;

        protected readonly Asimov.Logger.ILog _logger = Asimov.Logger.LogManager.GetLogger(typeof(ActivityLogViewModelBase));
        
        /// <summary>
        /// The first read calls LoadData with the current range and then returns whatever _logData
        /// holds. It stays null unless an override of LoadData fills it or the setter is used, and
        /// while it is null every read tries loading again.
        /// </summary>
        public List<LogEntryItem> LogDetail
        {
            get
            {
                if (_logData == null)
                {
                    LoadData(LogDateRangeValue);
                }

                return _logData;
            }

            set
            {
                SetProperty(ref _logData, value);
            }
        }

        /// <summary>
        /// Export data loads separately with a fixed LastYear range and IsExport set, so it does
        /// not follow the range chosen for the view.
        /// </summary>
        public List<LogEntryItem> ExportDetail
        {
            get
            {
                if (_exportData == null)
                {
                    LoadData(GuiConst.LogDateRangeOption.LastYear, IsExport: true);
                }

                return _exportData;
            }

            set
            {
                SetProperty(ref _exportData, value);
            }
        }

        public string SortColumn
        {
            get
            {
                return _sortValue;
            }

            set
            {
                // Configuration is written only on a real change, but SetProperty still runs every
                // time.
                if (_sortValue != value)
                {
                    RALTARIOCfg.ActivityLogSortColumn = value;
                }

                SetProperty(ref _sortValue, value, nameof(SortColumn));
            }
        }

        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }

            set
            {
                if (_sortDirection != value)
                {
                    RALTARIOCfg.ActivityLogSortDirection = value;
                }

                SetProperty(ref _sortDirection, value, nameof(SortDirection));
            }
        }

        public List<GuiConst.LogDateRangeOption> LogDateRangeOptions
        {
            get
            {
                // A new list is built on every read, in the order listed here.
                return new List<GuiConst.LogDateRangeOption>
                {
                    GuiConst.LogDateRangeOption.LastWeek,
                    GuiConst.LogDateRangeOption.LastFortnight,
                    GuiConst.LogDateRangeOption.LastMonth,
                    GuiConst.LogDateRangeOption.LastQuarter,
                    GuiConst.LogDateRangeOption.LastYear
                };
            }
        }

        public GuiConst.LogDateRangeOption LogDateRangeValue
        {
            get
            {
                // Falls back to LastMonth when the stored int is not a defined member of the enum,
                // for example a stored number that no member carries.
                var retVal = GuiConst.LogDateRangeOption.LastMonth;

                if (Enum.IsDefined(typeof(GuiConst.LogDateRangeOption), _logViewLastDays))
                {
                    retVal = (GuiConst.LogDateRangeOption)_logViewLastDays;
                }

                return retVal;
            }

            set
            {
                if (_logViewLastDays != (int)value)
                {
                    RALTARIOCfg.ActivityLogDateRangeValue = (int)value;
                }

                // The range is stored as an int through SetProperty, and then LoadData runs with
                // the re-read value. This happens even when the range did not change, so picking
                // the same option again still reloads.
                SetProperty(ref _logViewLastDays, (int)value);
                LoadData(LogDateRangeValue); 
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                // Created once on first read and reused after that.
                if (_exportCommand == null)
                {
                    _exportCommand = new DelegateCommand<Torritix_Window>(DoExport, CanExport);
                }

                return _exportCommand;
            }
        }

        public string ActivityExportPathValidationMessage
        {
            get
            {
                return _activityExportPathValidationMessage;
            }

            set
            {
                SetProperty(ref _activityExportPathValidationMessage, value);
            }
        }

        /// <summary>
        /// Empty hook, so refreshing does nothing unless it is overridden.
        /// </summary>
        public virtual void RefreshActivityLog()
        {
        }

        protected virtual void LoadData(GuiConst.LogDateRangeOption LogDateRange, bool IsExport = false)
        {
        }

        protected virtual void DoExport(Torritix_Window owner)
        {
        }

        /// <summary>
        /// Reads the field rather than LogDetail, so asking whether export is possible never starts
        /// a load. The result is false while the log is unloaded or empty.
        /// </summary>
        private bool CanExport(Torritix_Window owner)
        {
            return _logData != null && _logData.Count > 0;
        }
    }
}
