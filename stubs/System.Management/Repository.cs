// Stand-in for the WMI repository of System.Management (see ManagementObject.cs): the namespaces, classes and
// instances the product creates, kept in the folder WMI of the data path (TORRITIX_DATA_PATH, else the local
// application data folder, as the service's own data folder): a folder per namespace (root\Torritix\PlatformUpdateEvents
// is WMI/root/torritix/platformupdateevents), a file <class>.class per class definition, a file per instance under
// <class>/ (named by its key values), and Restarts.log, the restart requests recorded instead of carried out.
// root and root\cimv2 are there from the start; this machine's Win32 classes come from Machine.cs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class Repository
    {
        private const string DATA_PATH_VARIABLE = "TORRITIX_DATA_PATH";

        private const string NAMESPACE_CLASS = "__NAMESPACE";

        private const string KEY = "key";

        private static readonly string[] BUILT_IN_NAMESPACES = { "root", @"root\cimv2" };

        private static string Folder
        {
            get
            {
                var data = Environment.GetEnvironmentVariable(DATA_PATH_VARIABLE);
                if (string.IsNullOrWhiteSpace(data))
                {
                    data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                }
                return Path.Combine(data, "WMI");
            }
        }

        /// <summary>The class's properties (types and keys, no values); null when the namespace has no such class.</summary>
        internal static PropertyDataCollection GetClass(string namespacePath, string className)
        {
            CheckNamespace(namespacePath);
            if (string.Equals(className, NAMESPACE_CLASS, StringComparison.OrdinalIgnoreCase))
            {
                var definition = new PropertyDataCollection();
                definition.AddValue("Name", null, CimType.String).Qualifiers.IsKey = true;
                return definition;
            }

            var machine = Machine.GetInstance(namespacePath, className);
            if (machine != null)
            {
                return machine.CloneDefinition();
            }

            var file = ClassFile(namespacePath, className);
            if (!File.Exists(file))
            {
                return null;
            }

            var properties = new PropertyDataCollection();
            foreach (var fields in File.ReadAllLines(file).Select(line => line.Split('\t')))
            {
                properties.AddValue(fields[0], null, (CimType)int.Parse(fields[1], CultureInfo.InvariantCulture)).Qualifiers.IsKey = fields[2] == KEY;
            }
            return properties;
        }

        internal static void PutClass(string namespacePath, string className, PropertyDataCollection properties)
        {
            CheckNamespace(namespacePath);
            var lines = new List<string>();
            foreach (PropertyData property in properties)
            {
                lines.Add(string.Join("\t", property.Name, ((int)property.Type).ToString(CultureInfo.InvariantCulture), property.Qualifiers.IsKey ? KEY : "-"));
            }
            File.WriteAllLines(ClassFile(namespacePath, className), lines);
        }

        /// <summary>Deletes the class and its instances.</summary>
        internal static void DeleteClass(string namespacePath, string className)
        {
            var definition = GetClass(namespacePath, className);
            var file = ClassFile(namespacePath, className);
            if (definition == null || !File.Exists(file))
            {
                throw new ManagementException(ManagementStatus.NotFound);
            }

            File.Delete(file);
            var instances = InstanceFolder(namespacePath, className);
            if (Directory.Exists(instances))
            {
                Directory.Delete(instances, true);
            }
        }

        /// <summary>The instances of the class (none of a class the namespace lacks).</summary>
        internal static List<ManagementObject> GetInstances(string namespacePath, string className)
        {
            var machine = Machine.GetInstance(namespacePath, className);
            if (machine != null)
            {
                return new List<ManagementObject> { new ManagementObject(namespacePath, className, machine) };
            }

            var definition = GetClass(namespacePath, className);
            var folder = InstanceFolder(namespacePath, className);
            if (definition == null || !Directory.Exists(folder))
            {
                return new List<ManagementObject>();
            }

            return Directory.GetFiles(folder, "*.instance").OrderBy(file => file, StringComparer.Ordinal).Select(file =>
            {
                var properties = definition.CloneDefinition();
                foreach (var fields in File.ReadAllLines(file).Select(line => line.Split('\t')))
                {
                    var property = properties[fields[0]];
                    property.Value = Parse(Uri.UnescapeDataString(fields[1]), property.Type);
                }
                return new ManagementObject(namespacePath, className, properties);
            }).ToList();
        }

        /// <summary>Writes the instance, replacing the one with the same key values; an instance of __NAMESPACE makes a namespace.</summary>
        internal static string PutInstance(string namespacePath, string className, PropertyDataCollection properties)
        {
            if (GetClass(namespacePath, className) == null)
            {
                throw new ManagementException(ManagementStatus.NotFound);
            }

            if (string.Equals(className, NAMESPACE_CLASS, StringComparison.OrdinalIgnoreCase))
            {
                var name = (string)properties["Name"].Value;
                Directory.CreateDirectory(NamespaceFolder(namespacePath + "\\" + name));
                return namespacePath + ":" + NAMESPACE_CLASS + ".Name=\"" + name + "\"";
            }

            var values = properties.Cast<PropertyData>().Where(property => property.Value != null).ToList();
            var key = string.Join(",", values.Where(property => property.Qualifiers.IsKey).Select(property => property.Name + "=\"" + Format(property.Value) + "\""));
            var folder = Directory.CreateDirectory(InstanceFolder(namespacePath, className)).FullName;
            File.WriteAllLines(Path.Combine(folder, Uri.EscapeDataString(key) + ".instance"),
                               values.Select(property => property.Name + "\t" + Uri.EscapeDataString(Format(property.Value))));
            return namespacePath + ":" + className + "." + key;
        }

        /// <summary>Records a restart request (the stand-in does not restart this machine).</summary>
        internal static void RecordRestart(string namespacePath, string className, string methodName)
        {
            Directory.CreateDirectory(Folder);
            File.AppendAllText(Path.Combine(Folder, "Restarts.log"),
                               DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) + " " + namespacePath + ":" + className + "." + methodName + Environment.NewLine);
        }

        private static void CheckNamespace(string namespacePath)
        {
            if (!BUILT_IN_NAMESPACES.Contains(namespacePath.ToLowerInvariant()) && !Directory.Exists(NamespaceFolder(namespacePath)))
            {
                throw new ManagementException(ManagementStatus.InvalidNamespace);
            }
        }

        private static string NamespaceFolder(string namespacePath)
        {
            return Path.Combine(Folder, namespacePath.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar));
        }

        private static string ClassFile(string namespacePath, string className)
        {
            return Path.Combine(Directory.CreateDirectory(NamespaceFolder(namespacePath)).FullName, className.ToLowerInvariant() + ".class");
        }

        private static string InstanceFolder(string namespacePath, string className)
        {
            return Path.Combine(NamespaceFolder(namespacePath), className.ToLowerInvariant());
        }

        private static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Parse(string text, CimType type)
        {
            switch (type)
            {
                case CimType.SInt32: return int.Parse(text, CultureInfo.InvariantCulture);
                case CimType.UInt32: return uint.Parse(text, CultureInfo.InvariantCulture);
                case CimType.UInt16: return ushort.Parse(text, CultureInfo.InvariantCulture);
                default: return text;
            }
        }
    }
}
