using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Torritix.Obviria.Update;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// Reaches the update module's internal operation classes (Torritix.Obviria.Update.dll, referenced by the test
    /// project or built beside it) and makes packages the way the scan hands them over.
    /// </summary>
    internal static class OperationsTestKit
    {
        private static readonly Lazy<Assembly> _Module = new Lazy<Assembly>(LoadModule);

        public static Assembly Module => _Module.Value;

        public static Type ModuleType(string fullName)
        {
            return Module.GetType(fullName, true);
        }

        /// <summary>
        /// An operation object without running its constructor (the members under test use only their arguments).
        /// </summary>
        public static object BareOperation(string fullName)
        {
            return FormatterServices.GetUninitializedObject(ModuleType(fullName));
        }

        public static object CallPrivate(object target, string method, params object[] arguments)
        {
            var type = target.GetType();
            while (type != null)
            {
                var info = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(item => item.Name == method && item.GetParameters().Length == arguments.Length);
                if (info != null)
                {
                    try
                    {
                        return info.Invoke(target, arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw ex.InnerException;
                    }
                }
                type = type.BaseType;
            }
            throw new MissingMethodException(target.GetType().FullName, method);
        }

        public static TorritixUpdatePackageInfo Package(string releaseId, ComponentType componentType, string file = null,
            string name = null, string componentId = null, UpdateDependency dependencies = null, bool hasDependency = false, bool isDependency = false,
            Guid? id = null)
        {
            return new TorritixUpdatePackageInfo(id ?? Guid.NewGuid(), releaseId, name ?? "Package " + releaseId, "1.0.0", "A00", "2026-01-01",
                Criticality.Recommended, componentType, componentType == ComponentType.Bios ? Category.Bios : Category.Application,
                true, false, new Uri("http://127.0.0.1/" + releaseId + ".EXE"), file ?? Path.Combine(Path.GetTempPath(), "missing-" + releaseId + ".EXE"),
                0, null, default(HashAlgorithm), "Test package " + releaseId, dependencies, hasDependency, isDependency, false, false, null,
                componentId ?? string.Empty, null, new List<string>(), null);
        }

        private static Assembly LoadModule()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(item => item.GetName().Name == "Torritix.Obviria.Update");
            if (loaded != null)
            {
                return loaded;
            }
            var beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Torritix.Obviria.Update.dll");
            if (File.Exists(beside))
            {
                return Assembly.LoadFrom(beside);
            }
            try
            {
                return Assembly.Load("Torritix.Obviria.Update");
            }
            catch (FileNotFoundException)
            {
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (root != null && !Directory.Exists(Path.Combine(root.FullName, "build", "Torritix.Obviria.Update")))
                {
                    root = root.Parent;
                }
                var built = root == null ? null : Directory.GetFiles(Path.Combine(root.FullName, "build", "Torritix.Obviria.Update"), "Torritix.Obviria.Update.dll", SearchOption.AllDirectories)
                    .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                if (built == null)
                {
                    throw;
                }
                return Assembly.LoadFrom(built);
            }
        }
    }
}
