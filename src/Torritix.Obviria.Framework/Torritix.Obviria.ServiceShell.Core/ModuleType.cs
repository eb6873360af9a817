namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// What a module file is (<see cref="ModuleScanner.Scan"/>) and the provider role it declares
    /// (<see cref="ModuleScanner.ProviderType"/>, from its assembly metadata "ModuleType").
    /// </summary>
    public enum ModuleType
    {
        // provider roles

        /// <summary>No role declared.</summary>
        None,

        UpdateProvider,

        OSRecoveryProvider,

        DriverInstallProvider,

        AppInstallProvider,

        // kinds of module file

        /// <summary>Not a loadable assembly.</summary>
        Unknown,

        /// <summary>An assembly without module GUID or without services: a library, not a module.</summary>
        LibraryEmbedded,

        /// <summary>An executable module with continual services only.</summary>
        ExecutableServicesFactory,

        /// <summary>An executable module with WCF services.</summary>
        ExecutableServicesContainer,

        /// <summary>A library module with WCF services or continual services.</summary>
        LibraryServicesContainer,
    }
}
