using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface used to define common functionality of all view models.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Called when an user logs on to the system.
        /// </summary>
        void OnNewSession();
    }
}
