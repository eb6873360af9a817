using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.ContinualService;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Finds what a module assembly offers: its GUID (assembly GuidAttribute), its WCF services (public concrete
    /// classes implementing [ServiceContract] interfaces), its continual services (classes implementing
    /// <see cref="IContinual"/>) and the provider role it declares ([assembly: AssemblyMetadata("ModuleType", "…")]).
    /// Loads the assembly into the current AppDomain: run it in the module's (or a throw-away) AppDomain.
    /// </summary>
    public class ModuleScanner : MarshalByRefObject
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ModuleScanner));

        /// <summary>
        /// Key of the assembly metadata that names the module's provider role.
        /// </summary>
        public const string MODULE_TYPE_METADATA = "ModuleType";

        private readonly List<ServiceInfo> _ServiceInfoList = new List<ServiceInfo>();

        private readonly List<Type> _ContinualServiceList = new List<Type>();

        #endregion

        #region Properties

        public string ModulePathName { get; private set; }

        public Guid ModuleGuid { get; private set; }

        /// <summary>
        /// Provider role the module declares (None when it declares none).
        /// </summary>
        public ModuleType ProviderType { get; private set; }

        public IReadOnlyList<ServiceInfo> ServiceInfoList => _ServiceInfoList;

        public IReadOnlyList<Type> ContinualServiceList => _ContinualServiceList;

        #endregion

        #region Methods

        /// <summary>
        /// Scans the module and tells what kind of module file it is.
        /// </summary>
        public ModuleType Scan(string modulePathName)
        {
            Reset();
            ModulePathName = Path.GetFullPath(modulePathName);

            Assembly assembly;
            Type[] types;
            try
            {
                assembly = Assembly.LoadFrom(ModulePathName);
                types = GetTypes(assembly);
            }
            catch (Exception ex)
            {
                _Logger.Warn($"'{ModulePathName}' is not a loadable assembly", ex);
                return ModuleType.Unknown;
            }

            var guidAttribute = assembly.GetCustomAttribute<GuidAttribute>();
            if (guidAttribute == null || !Guid.TryParse(guidAttribute.Value, out var moduleGuid))
            {
                _Logger.Info($"'{ModulePathName}' has no module GUID");
                return ModuleType.LibraryEmbedded;
            }

            ModuleGuid = moduleGuid;

            foreach (var type in types.Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition))
            {
                var contracts = type.GetInterfaces()
                                    .Where(contract => contract.GetCustomAttribute<ServiceContractAttribute>(false) != null)
                                    .Select(contract => new ServiceContractInfo(contract, contract.GetCustomAttribute<BindingBehaviorAttribute>(false)))
                                    .ToList();

                if (contracts.Count > 0 && type.IsPublic)
                {
                    _ServiceInfoList.Add(new ServiceInfo(type, contracts));
                }

                if (typeof(IContinual).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    _ContinualServiceList.Add(type);
                }
            }

            if (_ServiceInfoList.Count == 0 && _ContinualServiceList.Count == 0)
            {
                _Logger.Info($"'{ModulePathName}' has no services");
                return ModuleType.LibraryEmbedded;
            }

            var providerType = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                                       .FirstOrDefault(metadata => metadata.Key == MODULE_TYPE_METADATA)?.Value;
            ProviderType = Enum.TryParse(providerType, out ModuleType role) && role <= ModuleType.AppInstallProvider ? role : ModuleType.None;

            var isExecutable = string.Equals(Path.GetExtension(ModulePathName), ".exe", StringComparison.OrdinalIgnoreCase);
            if (!isExecutable)
            {
                return ModuleType.LibraryServicesContainer;
            }

            return _ServiceInfoList.Count > 0 ? ModuleType.ExecutableServicesContainer : ModuleType.ExecutableServicesFactory;
        }

        /// <summary>
        /// Forgets the last scan.
        /// </summary>
        public void Reset()
        {
            ModulePathName = null;
            ModuleGuid = Guid.Empty;
            ProviderType = ModuleType.None;
            _ServiceInfoList.Clear();
            _ContinualServiceList.Clear();
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                foreach (var loaderException in ex.LoaderExceptions.Where(item => item != null).Take(5))
                {
                    _Logger.Warn($"Type load problem in '{assembly.Location}': {loaderException.Message}");
                }

                return ex.Types.Where(type => type != null).ToArray();
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A WCF service class of the module and its contracts.
        /// </summary>
        public sealed class ServiceInfo
        {
            public ServiceInfo(Type classType, IReadOnlyList<ServiceContractInfo> contractInfoList)
            {
                ClassType = classType;
                ContractInfoList = contractInfoList;
            }

            public Type ClassType { get; }

            public IReadOnlyList<ServiceContractInfo> ContractInfoList { get; }
        }

        /// <summary>
        /// A service contract and what it declares for its binding.
        /// </summary>
        public sealed class ServiceContractInfo
        {
            public ServiceContractInfo(Type interfaceType, BindingBehaviorAttribute bindingBehavior)
            {
                InterfaceType = interfaceType;
                BindingBehavior = bindingBehavior;
            }

            public Type InterfaceType { get; }

            public BindingBehaviorAttribute BindingBehavior { get; }
        }

        #endregion
    }
}
