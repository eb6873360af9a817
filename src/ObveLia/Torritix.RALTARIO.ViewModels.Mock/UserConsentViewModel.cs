/*
 * A sealed concrete view model that adds nothing to UserConsentViewModelBase.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    sealed public class UserConsentViewModel : UserConsentViewModelBase { }
}
