/*
 * Contract for proxy settings: server, nullable port and user name values, a default-proxy toggle
 * and command, and enable, mandatory and validate flags for the form fields. ValidateProxySettings
 * returns one bool for the whole form.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IProxySettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        bool UseAuthentication { get; set; }
        /// <summary>
        /// UseAuthenticationIsEnabled and UseAuthenticationEnabled are separate members with nearly
        /// identical names, so implementers must supply both.
        /// </summary>
        bool UseAuthenticationIsEnabled { get; set; }
        bool UseDefaultProxyEnabled { get; }

        bool UseDefaultProxy { get; set; }

        /// <summary>
        /// Being nullable, a missing port is distinct from a port of zero.
        /// </summary>
        int? Port { get; set; }

        string Server { get; set; }

        string UserName { get; set; }

        bool ServerEnabled { get; set; }

        bool PortEnabled { get; set; }

        bool UseAuthenticationEnabled { get; set; }
        ICommand UseDefaultProxyCommand { get; }
        bool ShowPlainTextIsEnabled { get; set; }
        bool MandatoryServerTextIsEnabled { get; set; }
        bool MandatoryUnameTextIsEnabled { get; set; }
        bool ValidatePortIsEnabled { get; set; }
        bool ValidateServerIsEnabled { get; set; }
        void EnableOrDisableShowPlainText(bool enabled);
        bool ValidateProxySettings();
    }
}
