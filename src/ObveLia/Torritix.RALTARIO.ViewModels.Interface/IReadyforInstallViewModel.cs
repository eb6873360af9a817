/*
 * Contract for the ready-for-install view: one read-only list of ComponentInfo named
 * SuccessfullyDownloadedUpdates.
 */
using Torritix.RALTARIO.ViewModels.Extensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IReadyForInstallViewModel : IViewModel, INotifyPropertyChanged
    {        
        List<ComponentInfo> SuccessfullyDownloadedUpdates { get; }
    }
}
