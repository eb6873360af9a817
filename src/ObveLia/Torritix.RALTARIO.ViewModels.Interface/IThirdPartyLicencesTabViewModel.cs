/*
 * Contract for the licenses tab: one read-only LicenseText string.
 */
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IThirdPartyLicensesTabViewModel : IViewModel, INotifyPropertyChanged
    {
        string LicenseText { get; }
    }
}
