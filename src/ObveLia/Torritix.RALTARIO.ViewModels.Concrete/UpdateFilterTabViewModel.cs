/*
 * Concrete view model, not sealed, that adds no members to its base.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
    }
}
