/*
 * Exposes the successfully downloaded updates handed to the constructor; the getter returns that
 * same list reference, so changes made through either side are seen by both.
 */
using System.Collections.Generic;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class ReadyForInstallViewModelBase : ViewModel, IReadyForInstallViewModel, IViewModel
    {
        public ReadyForInstallViewModelBase(List<ComponentInfo> downloadedUpdates)
        {
            _successfullyDownloadedUpdates= downloadedUpdates;
        }

        private List<ComponentInfo> _successfullyDownloadedUpdates;
        public List<ComponentInfo> SuccessfullyDownloadedUpdates => _successfullyDownloadedUpdates;
    }
}
