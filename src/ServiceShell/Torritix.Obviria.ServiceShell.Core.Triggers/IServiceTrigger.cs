using System;

namespace Torritix.Obviria.ServiceShell.Core.Triggers
{
    /// <summary>
    /// Controls how a service is awakened
    /// </summary>
    interface IServiceTrigger
    {
        /// <summary>
        /// <para>Updates a service activation trigger.</para>
        /// </summary>
        bool Update(string serviceName);

        /// <summary>
        /// <para>Removes a service activation trigger.</para>
        /// </summary>
        bool Remove(string serviceName);

        /// <summary>
        /// <para>Activates the service with a given timeout.</para>
        /// </summary>
        /// <returns>
        /// <para>True if service is successfully activated otherwise false.</para>
        /// </returns>
        ActivateResult Activate(string serviceName, TimeSpan timeout);
    }

    /// <summary>
    /// Besides success or failure, tells the caller why the service could not be started.
    /// </summary>
    enum ActivateResult
    {
        Succeeded,
        Failed,
        ServiceNotInstalled,
        ServiceDisabled
    }

    enum ServiceStartup
    {
        /// <summary>
        /// The numbers follow the Windows service start type codes, so the members must not be
        /// renumbered.
        /// </summary>
        Boot =  0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }
}
