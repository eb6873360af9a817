using System;
using System.Diagnostics;
using System.Windows.Input;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// This class has the functions and properties required for enforcement of UserConsent which are independent of UI Layer
    /// </summary>
    public class UserConsentViewModelBase : ViewModel, IUserConsentViewModel
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UserConsentViewModelBase));
        private DelegateCommand _privacyLinkCommand;

        #region Properties

        /// <summary>
        /// Property bound to the corresponding value in user settings
        /// </summary>
        public bool UserConsent
        {
            get
            {
                return Settings.General.UserConsent;
            }
            set
            {
                UpdateViewSetting(() => { Settings.General.UserConsent = value; }, "UserConsent");
            }
        }

        /// <summary>
        /// To Enable/Disable User Controls.
        /// </summary>
        public bool IsUserConsentEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// For getting the Torritix Privacy Statement URL from the configuration item.
        /// </summary>
        protected string PrivacyStatementLinkUrl
        {
            get
            {
                return CommonCfg.TorritixPrivacyStatementUrl;
            }
        }
        #endregion
        public UserConsentViewModelBase()
        {
        }
        public ICommand LaunchPrivacyStatementCommand
        {
            get
            {
                if (_privacyLinkCommand == null)
                {
                    _privacyLinkCommand = new DelegateCommand(DoLaunchPrivacyStatement, CanLaunchPrivacyStatement);
                }

                return _privacyLinkCommand;
            }
        }

        /// <summary>
        /// Launches Torritix Privacy Statement link.
        /// </summary>
        private void DoLaunchPrivacyStatement()
        {
            try
            {
                Process.Start(PrivacyStatementLinkUrl);
            }
            catch (Exception ex)
            {
                ex.Data.Add("URL", PrivacyStatementLinkUrl);
                _logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Decides when the DelegateCommand object should be enabled. Command parameter is not being used.
        /// </summary>
        private bool CanLaunchPrivacyStatement()
        {
            return true;
        }
    }
}
