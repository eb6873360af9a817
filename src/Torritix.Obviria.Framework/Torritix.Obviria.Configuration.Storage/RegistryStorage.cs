using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps configuration values in the registry under a root key given by its full path ("HKLM\SOFTWARE\...");
    /// a nested configuration class is a sub key. Under Mono the registry is the file emulation of
    /// Microsoft.Win32.Registry (MONO_REGISTRY_PATH).
    /// </summary>
    public class RegistryStorage : ConfigStorage
    {
        #region Constructors

        /// <summary>
        /// Creates the storage over a root key.
        /// </summary>
        /// <param name="rootPath">full path of the root key, e.g. HKLM\SOFTWARE\TORRITIX\UpdateService\Service</param>
        public RegistryStorage(string rootPath)
        {
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                throw new ArgumentException("Empty registry path", nameof(rootPath));
            }

            RootPath = rootPath.TrimEnd('\\', '/');
        }

        #endregion

        #region Properties

        /// <summary>
        /// Full path of the root key.
        /// </summary>
        public string RootPath { get; }

        #endregion

        #region Static

        /// <summary>
        /// Creates the service's registry key (and its parents) when missing.
        /// </summary>
        /// <param name="path">full path, e.g. HKLM\SOFTWARE\TORRITIX\UpdateService\Service</param>
        public static void CreateServiceRegistryKeys(string path)
        {
            Registry.CreateKey(path);
        }

        #endregion

        #region ConfigStorage

        /// <inheritdoc />
        public override bool TryRead(string path, string name, out object value)
        {
            using (var key = Registry.OpenKey(KeyPath(path)))
            {
                value = key?.GetValue(name);
            }

            return value != null;
        }

        /// <inheritdoc />
        public override void Write(string path, string name, object value)
        {
            if (value == null)
            {
                Delete(path, name);
                return;
            }

            using (var key = Registry.OpenKey(KeyPath(path), true, true))
            {
                key.SetValue(name, value, KindOf(value));
            }
        }

        /// <inheritdoc />
        public override void Delete(string path, string name)
        {
            using (var key = Registry.OpenKey(KeyPath(path), true))
            {
                key?.DeleteValue(name, false);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetNames(string path)
        {
            using (var key = Registry.OpenKey(KeyPath(path)))
            {
                return key?.GetValueNames().ToList() ?? new List<string>();
            }
        }

        #endregion

        #region Helpers

        private string KeyPath(string path)
        {
            return string.IsNullOrEmpty(path) ? RootPath : RootPath + "\\" + path;
        }

        private static RegistryValueKind KindOf(object value)
        {
            switch (value)
            {
                case int _:
                    return RegistryValueKind.DWord;
                case long _:
                    return RegistryValueKind.QWord;
                case string[] _:
                    return RegistryValueKind.MultiString;
                case byte[] _:
                    return RegistryValueKind.Binary;
                default:
                    return RegistryValueKind.String;
            }
        }

        #endregion
    }
}
