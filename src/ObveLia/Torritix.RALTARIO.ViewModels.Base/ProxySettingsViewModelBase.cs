using System;
using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The proxy part of the settings dialog: the system (default) proxy or a custom server, port and optional
    /// user name, kept in Settings.General.CustomProxySettings (the password is written by the ProxyView itself).
    /// </summary>
    public abstract class ProxySettingsViewModelBase : ViewModel, IProxySettingsViewModel, IViewModel
    {
        private const int MIN_PORT = 1;
        private const int MAX_PORT = 65535;

        private ICommand _useDefaultProxyCommand;
        private bool _showPlainTextIsEnabled = true;
        private bool _mandatoryServerTextIsEnabled;
        private bool _mandatoryUnameTextIsEnabled;
        private bool _validatePortIsEnabled;
        private bool _validateServerIsEnabled;
        private bool _useAuthenticationIsEnabled = true;

        /// <summary>Whether the proxy of the system is used (else the custom server).</summary>
        public bool UseDefaultProxy
        {
            get { return (bool)Settings.General.CustomProxySettings.UseDefaultProxy; }
            set
            {
                UpdateViewSetting(() => Settings.General.CustomProxySettings.UseDefaultProxy = value);
                RaiseEnabledStates();
            }
        }

        /// <summary>Whether the user may change the proxy settings.</summary>
        public bool UseDefaultProxyEnabled => Common.IsControlEnabled();

        public string Server
        {
            get { return (string)Settings.General.CustomProxySettings.Server; }
            set { UpdateViewSetting(() => Settings.General.CustomProxySettings.Server = value); }
        }

        public int? Port
        {
            get { return (int?)Settings.General.CustomProxySettings.Port; }
            set { UpdateViewSetting(() => Settings.General.CustomProxySettings.Port = value); }
        }

        public bool UseAuthentication
        {
            get { return (bool)Settings.General.CustomProxySettings.UseAuthentication; }
            set
            {
                UpdateViewSetting(() => Settings.General.CustomProxySettings.UseAuthentication = value);
                RaisePropertyChanged(nameof(UseAuthenticationEnabled));
            }
        }

        public string UserName
        {
            get { return (string)Settings.General.CustomProxySettings.ProxyAuthentication.UserName; }
            set { UpdateViewSetting(() => Settings.General.CustomProxySettings.ProxyAuthentication.UserName = value); }
        }

        /// <summary>Whether the server can be edited (custom proxy chosen and settings not locked).</summary>
        public bool ServerEnabled
        {
            get { return UseDefaultProxyEnabled && !UseDefaultProxy; }
            set { RaisePropertyChanged(); }
        }

        /// <summary>Whether the port can be edited.</summary>
        public bool PortEnabled
        {
            get { return ServerEnabled; }
            set { RaisePropertyChanged(); }
        }

        /// <summary>Whether the user name and password can be edited.</summary>
        public bool UseAuthenticationEnabled
        {
            get { return ServerEnabled && UseAuthentication; }
            set { RaisePropertyChanged(); }
        }

        /// <summary>Whether the "use authentication" check box can be changed.</summary>
        public bool UseAuthenticationIsEnabled
        {
            get { return _useAuthenticationIsEnabled && ServerEnabled; }
            set { SetProperty(ref _useAuthenticationIsEnabled, value); }
        }

        /// <summary>Switches between the system proxy and the custom one.</summary>
        public ICommand UseDefaultProxyCommand
        {
            get { return _useDefaultProxyCommand ?? (_useDefaultProxyCommand = new DelegateCommand(RaiseEnabledStates)); }
        }

        /// <summary>Whether the password may be shown as plain text (not for a stored, encrypted one).</summary>
        public bool ShowPlainTextIsEnabled
        {
            get { return _showPlainTextIsEnabled; }
            set { SetProperty(ref _showPlainTextIsEnabled, value); }
        }

        /// <summary>Shows that the server is missing.</summary>
        public bool MandatoryServerTextIsEnabled
        {
            get { return _mandatoryServerTextIsEnabled; }
            set { SetProperty(ref _mandatoryServerTextIsEnabled, value); }
        }

        /// <summary>Shows that the user name is missing.</summary>
        public bool MandatoryUnameTextIsEnabled
        {
            get { return _mandatoryUnameTextIsEnabled; }
            set { SetProperty(ref _mandatoryUnameTextIsEnabled, value); }
        }

        /// <summary>Shows that the port is missing or out of range.</summary>
        public bool ValidatePortIsEnabled
        {
            get { return _validatePortIsEnabled; }
            set { SetProperty(ref _validatePortIsEnabled, value); }
        }

        /// <summary>Shows that the server is not a valid host name or address.</summary>
        public bool ValidateServerIsEnabled
        {
            get { return _validateServerIsEnabled; }
            set { SetProperty(ref _validateServerIsEnabled, value); }
        }

        public void EnableOrDisableShowPlainText(bool enabled)
        {
            ShowPlainTextIsEnabled = enabled;
        }

        /// <summary>
        /// Checks the custom proxy: a server that is a valid host, a port in 1..65535 and, with authentication,
        /// a user name. Sets the flags that show what is wrong; true when nothing is.
        /// </summary>
        public bool ValidateProxySettings()
        {
            if (UseDefaultProxy)
            {
                MandatoryServerTextIsEnabled = ValidateServerIsEnabled = ValidatePortIsEnabled = MandatoryUnameTextIsEnabled = false;
                return true;
            }

            string server = Server;
            MandatoryServerTextIsEnabled = string.IsNullOrWhiteSpace(server);
            ValidateServerIsEnabled = !MandatoryServerTextIsEnabled && Uri.CheckHostName(server.Trim()) == UriHostNameType.Unknown;
            ValidatePortIsEnabled = !Port.HasValue || Port.Value < MIN_PORT || Port.Value > MAX_PORT;
            MandatoryUnameTextIsEnabled = UseAuthentication && string.IsNullOrWhiteSpace(UserName);

            return !(MandatoryServerTextIsEnabled || ValidateServerIsEnabled || ValidatePortIsEnabled || MandatoryUnameTextIsEnabled);
        }

        private void RaiseEnabledStates()
        {
            RaisePropertyChanged(nameof(ServerEnabled));
            RaisePropertyChanged(nameof(PortEnabled));
            RaisePropertyChanged(nameof(UseAuthenticationEnabled));
            RaisePropertyChanged(nameof(UseAuthenticationIsEnabled));
        }
    }
}
