/*
 * Contract for user consent: a settable UserConsent flag and a read-only IsUserConsentEnabled
 * flag.
 */
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{    
    public interface IUserConsentViewModel : IViewModel, INotifyPropertyChanged
    {
        bool UserConsent { get; set; }        
        bool IsUserConsentEnabled { get; }
      
    }
}
