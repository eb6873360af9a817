/*
 * Contract for the setup view: two settable flags, UseReccomendedScheduleDefaults and
 * SchedulerOff.
 */
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface ISetupViewModel : IViewModel, INotifyPropertyChanged
    {
        bool UseReccomendedScheduleDefaults { get; set; }

        bool SchedulerOff { get; set; }
    }
}
