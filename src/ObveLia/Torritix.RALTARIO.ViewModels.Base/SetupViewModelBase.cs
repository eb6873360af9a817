using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using System;
using System.Windows.Input;
using Torritix;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base class of setup view model containing logic for showing introduction diolouge.
    /// </summary>
    public class SetupViewModelBase : Torritix.Clarity.MVVM.ViewModel, ISetupViewModel
    {
        /// <summary>
        /// ILog object to write the logs
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(SetupViewModelBase));

        /// <summary>
        /// Determines whether the recommended schedule defaults are used.
        /// </summary>
        private bool _useDefaults = true;

        /// <summary>
        /// Gets a value indicating whether out of box experience.
        /// </summary>
        public bool IsOutOfBoxExperience
        {
            get
            {
                return App.IsRunningOutOfBoxExperience;
            }
        }

        /// <summary>
        /// Backing field to keep track of value of SchedulerOff property.
        /// </summary>
        private bool _off;

        
        /// <summary>
        /// Gets or sets if Scheduler should be turned OFF.
        /// </summary>
        public bool SchedulerOff
        {
            get { return _off; }
            set { SetProperty(ref _off, value, "SchedulerOff"); }
        }

        /// <summary>
        /// Gets or sets if Application should be launched with Reccomened schedule Settings.
        /// </summary>
        public bool UseReccomendedScheduleDefaults
        {
            get { return _useDefaults; }
            set { SetProperty(ref _useDefaults, value, "UseReccomendedScheduleDefaults"); }
        }

        /// <summary>
        /// DelegateCommand for OK command
        /// </summary>
        private DelegateCommand<Torritix_Window> _okCmd = null;

        /// <summary>
        /// It is to handle OK button click.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCmd == null)
                {
                    _okCmd = new DelegateCommand<Torritix_Window>(DoOk, null);
                }
                return _okCmd;
            }
        }

        /// <summary>
        /// It is to handle OK button click.
        /// </summary>
        /// <param name="dialog">dialog view</param>
        private void DoOk(Torritix_Window dialog)
        {
            //To show this window only once in entire app use.
            if (RALTARIOCfg.ShowSetupPopup)
            {
                RALTARIOCfg.ShowSetupPopup = false;
            }

            if (dialog != null)
            {
                dialog.DialogResult = true;
                dialog.Close();

                if (_useDefaults == false)
                {
                    //if not using defaults apply the settings changed in regkey.
                    try
                    {
                        Settings.CreateWritableView();
                        Settings.Schedule.ScheduleMode = ScheduleModeOption.StartupOnly;
                        //persist all the settings which are having dirty bit set.
                        Settings.PersistDirtyViewItems();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                    }
                }
            }
        }
    }
}
