using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.ServiceShell.ContinualService
{
    /// <summary>
    /// A service of a module that runs for as long as the module is loaded (started on load, stopped on unload).
    /// </summary>
    public interface IContinual
    {
        Task StartAsync(IProgress<float> progress, CancellationToken cancellationToken);

        Task StopAsync(IProgress<float> progress, CancellationToken cancellationToken);

        Task ShutdownAsync(IProgress<float> progress, CancellationToken cancellationToken);
    }
}
