using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    /// <summary>
    /// Registry access by full path in the short ("HKLM\SOFTWARE\...") or long ("HKEY_LOCAL_MACHINE\...") form.
    /// A value is named by the last segment of its path. Both '\' and '/' separate the segments, so paths built
    /// with Path.Combine on any platform are understood.
    /// </summary>
    public static class Registry
    {
        #region Nested

        /// <summary>
        /// Well known registry paths of the update service.
        /// </summary>
        public static class RegistryPath
        {
            /// <summary>Applications registered for self-update notification.</summary>
            public const string RegisteredUpdatePackages = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Service\UpdateRegistration";
        }

        #endregion

        #region Path mapping

        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>
        /// Splits a full registry path into its hive and the sub key path below it.
        /// </summary>
        /// <param name="path">e.g. HKLM\SOFTWARE\TORRITIX</param>
        /// <param name="subKey">the path below the hive, separated by '\'</param>
        /// <returns>the hive key</returns>
        public static RegistryKey GetHive(string path, out string subKey)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Empty registry path", nameof(path));
            }

            var parts = path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            subKey = string.Join("\\", parts.Skip(1));
            switch (parts[0].ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKU":
                case "HKEY_USERS":
                    return Microsoft.Win32.Registry.Users;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    throw new ArgumentException("Unknown registry hive in " + path, nameof(path));
            }
        }

        /// <summary>
        /// Splits a value path into the key path and the value name (its last segment).
        /// </summary>
        private static void SplitValuePath(string valuePath, out string keyPath, out string valueName)
        {
            var trimmed = valuePath.TrimEnd(Separators);
            int index = trimmed.LastIndexOfAny(Separators);
            keyPath = index < 0 ? trimmed : trimmed.Substring(0, index);
            valueName = index < 0 ? string.Empty : trimmed.Substring(index + 1);
        }

        /// <summary>
        /// Opens a key by its full path; null when it does not exist (and create is false).
        /// </summary>
        public static RegistryKey OpenKey(string path, bool writable = false, bool create = false)
        {
            var hive = GetHive(path, out string subKey);
            if (subKey.Length == 0)
            {
                return hive;
            }

            return create ? hive.CreateSubKey(subKey) : hive.OpenSubKey(subKey, writable);
        }

        #endregion

        #region Keys

        /// <summary>
        /// Creates the key (and its parents) when missing.
        /// </summary>
        public static void CreateKey(string path)
        {
            using (OpenKey(path, true, true))
            {
            }
        }

        /// <summary>
        /// True when the path names an existing key, or an existing value of its parent key.
        /// </summary>
        public static bool KeyExists(string path)
        {
            using (var key = OpenKey(path))
            {
                if (key != null)
                {
                    return true;
                }
            }

            SplitValuePath(path, out string keyPath, out string valueName);
            using (var parent = OpenKey(keyPath))
            {
                return parent != null && parent.GetValueNames().Contains(valueName, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Deletes the key tree at the path, or the value of that name when no such key exists.
        /// </summary>
        public static void DeleteKey(string path)
        {
            SplitValuePath(path, out string keyPath, out string name);
            using (var parent = OpenKey(keyPath, true))
            {
                if (parent == null)
                {
                    return;
                }

                if (parent.GetSubKeyNames().Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    parent.DeleteSubKeyTree(name, false);
                }
                else
                {
                    parent.DeleteValue(name, false);
                }
            }
        }

        /// <summary>
        /// Enumerates the full paths of the sub keys of a key (none when it does not exist).
        /// </summary>
        public static IEnumerable<string> EnumerateKeys(string path)
        {
            string[] names;
            using (var key = OpenKey(path))
            {
                names = key?.GetSubKeyNames() ?? new string[0];
            }

            var prefix = path.TrimEnd(Separators);
            return names.Select(name => prefix + "\\" + name).ToList();
        }

        #endregion

        #region Values

        /// <summary>
        /// Reads the value named by the last segment of the path; defaultValue when the key or value is missing.
        /// </summary>
        public static object GetValue(string valuePath, object defaultValue = null)
        {
            SplitValuePath(valuePath, out string keyPath, out string name);
            try
            {
                using (var key = OpenKey(keyPath))
                {
                    return key?.GetValue(name, defaultValue) ?? defaultValue;
                }
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the value named by the last segment of the path, creating the key when missing.
        /// </summary>
        public static void SetValue(string valuePath, object value, RegistryValueKind kind = RegistryValueKind.Unknown)
        {
            SplitValuePath(valuePath, out string keyPath, out string name);
            using (var key = OpenKey(keyPath, true, true))
            {
                if (value is Enum)
                {
                    value = Convert.ToInt32(value);
                }

                if (kind == RegistryValueKind.Unknown)
                {
                    key.SetValue(name, value);
                }
                else
                {
                    key.SetValue(name, value, kind);
                }
            }
        }

        #endregion
    }
}
