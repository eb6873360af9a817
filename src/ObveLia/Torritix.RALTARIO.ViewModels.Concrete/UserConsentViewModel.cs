/*
 * Sealed view model that adds nothing to UserConsentViewModelBase; its empty constructor only runs
 * the base constructor.
 */
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class UserConsentViewModel : UserConsentViewModelBase
    {
        public UserConsentViewModel()
        {
        }
    }
}
