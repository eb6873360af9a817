using Torritix.App.Core;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.MVVM;
using System;
using System.Diagnostics;
using System.Windows.Input;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;
using Torritix.App.Core.Configuration;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base class for the side bar view model
    /// </summary>
    public class SideBarViewModelBase : Torritix.Clarity.MVVM.ViewModel,ISideBarViewModel
    {
        /// <summary>
        /// Backing-field for the date and time of the last update check 
        /// </summary>
        private DateTime _lastCheckForUpdates;
        /// <summary>
        /// Backing-field for the date and time of the last update installation
        /// </summary>
        private DateTime _lastInstallUpdates;
        /// <summary>
        /// ILog object to write the logs
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SideBarViewModelBase));

        /// <summary>
        /// Variable to check if Links in the Sidebar can be clicked or not and open in the browser
        /// </summary>
        private bool _isLinksEnabled = true;

        public string ModelId
        {
            get;
            protected set;
        }

        public string ModelName
        {
            get;
            protected set;
        }

        public string ServiceTag
        {
            get;
            protected set;
        }
        
         public DateTime LastCheckForUpdates
        {
            get
            {
                return _lastCheckForUpdates;
            }
            protected set
            {
                // The name string must match the property name, or bound views miss the change
                // notification.
                SetProperty(ref _lastCheckForUpdates, value, "LastCheckForUpdates");
            }
        }

        public DateTime LastInstallUpdates
        {
            get
            {
                return _lastInstallUpdates;
            }
            protected set
            {
                SetProperty(ref _lastInstallUpdates, value, "LastInstallUpdates");
            }
        }

        public SystemType SystemType
        {
            get;
            protected set;
        }

        public bool IsAppIdle
        {
            get;
            protected set;
        }
        protected int AppLanguageId
        {
            get;
            set;
        }

        protected string Version
        {
            get;
            set;
        }

        protected string ModelValue
        {
            get;
            set;
        }

        protected string Svctag
        {
            get;
            set;
        }

        protected string Bios
        {
            get;
            set;
        }

        protected string OsInfo
        {
            get;
            set;
        }

        protected string OsLanguageSetting
        {
            get;
            set;
        }

        protected string FeedbackLinkUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Delegate for launching the user feedback link page
        /// </summary>
        private DelegateCommand _feedbackLinkCommand = null;

        /// <summary>
        /// Launch the user feedback link page
        /// </summary>
        public ICommand FeedbackCommand
        {
            get
            {
                if (_feedbackLinkCommand == null)
                {
                    // Created lazily on first access. Every later read returns the same instance,
                    // so bindings share one command.
                    _feedbackLinkCommand = new DelegateCommand(DoLaunchFeedback, CanLaunchFeedback, true);
                }

                return _feedbackLinkCommand;
            }
        }
        /// <summary>
        /// Does nothing here; derived side bars override it to reload their data.
        /// </summary>
        public virtual void Refresh()
        {
        }

        public bool IsLinksEnabled
        {
            get
            {
                  return _isLinksEnabled;
                
            }
            set
            {
                // Raises change notification so the view can enable or disable the links.
                SetProperty(ref _isLinksEnabled, value, "IsLinksEnabled");
            }
        }

        /// <summary>
        /// Checking whether the launch feedback button can be able to load properly.
        /// </summary>
        /// <returns>It returns true if feedback can be launched, false if not</returns>
        private bool CanLaunchFeedback()
        {
            // Enabled only while no update operation is in progress. The state is read from the
            // app-wide locator each time the command is evaluated, so the button follows update
            // progress only when the command re-queries this check.
            return !App.Current.ViewModelLocator.UpdateViewModel.IsUpdateOperationInProgress? true : false;
        }

        /// <summary>
        /// Opens the user feedback page
        /// </summary>
        private void DoLaunchFeedback()
        {
            // Cleared before the launch attempt, so the app counts as attended even when opening
            // the link fails.
            App.IsRunningUnattended = false;
            try
            {
                // Any exception from the launch is logged below and not rethrown, so a bad or
                // unset URL cannot crash the side bar.
                Process.Start(FeedbackLinkUrl);
            }
            catch(Exception broad)
            {
                // Attaches the URL so the log shows which link failed to open.
                broad.Data.Add("URL", FeedbackLinkUrl);
                _logger.Error("Exception Occurred.", broad);
            }
        }

    }
}
