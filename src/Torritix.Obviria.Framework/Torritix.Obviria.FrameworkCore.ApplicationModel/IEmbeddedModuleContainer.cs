using System;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// A container created inside a module's AppDomain that loads and unloads the module there.
    /// </summary>
    public interface IEmbeddedModuleContainer
    {
        string ModulePathName { get; }

        Guid ModuleGuid { get; }

        bool Load(string modulePathName, int maxLoadTime);

        void Unload(ModuleUnloadReason unloadReason);
    }
}
