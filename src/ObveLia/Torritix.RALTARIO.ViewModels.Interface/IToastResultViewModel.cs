/*
 * Contract for the toast view: settable toast name and command id, a read-only update count and
 * result, a CanCreateToast check, Download and Install actions, a settable BIOS flag and a
 * CustomNotificationXML provider.
 */
using Torritix.Obviria.Update;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IToastResultViewModel : IViewModel, INotifyPropertyChanged
    {
        string ToastName { get; set; }

        string CommandId { get; set; }

        int UpdateCount { get; }

        bool CanCreateToast();

        void Download();

        void Install();

        bool ToastResult { get; }

        bool isBiosUpdateAvailable { get; set; }

        CustomNotificationXML GetCustomNotificationDetails();
    }
}
