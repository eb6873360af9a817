// Stand-in for System.Management (WMI), which the service shell's modules call and Mono does not implement (every
// query throws NotImplementedException). Only the members the product calls, with the signatures of .NET Framework's.
// WMI is the host here: Repository.cs keeps the namespaces, classes and instances the product creates in a folder of
// the data path; Machine.cs answers Win32_ComputerSystem, Win32_BIOS, Win32_OperatingSystem and Win32_SystemEnclosure
// from this machine and records a Win32_OperatingSystem.Reboot without restarting. Any other class has no instances,
// and a method call on it fails as WMI fails for a class it lacks (ManagementException "Not found").
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>A WMI class, instance or method parameters: a class name in a namespace and its properties.</summary>
    public class ManagementBaseObject : Component
    {
        private const string CLASS_PROPERTY = "__CLASS";

        private PropertyDataCollection _Properties;

        internal ManagementBaseObject(string namespacePath, string className, PropertyDataCollection properties)
        {
            NamespacePath = namespacePath;
            ClassName = className;
            _Properties = properties;
        }

        internal string NamespacePath { get; }

        internal string ClassName { get; set; }

        public PropertyDataCollection Properties
        {
            get { return _Properties ?? (_Properties = Bind()); }
        }

        public object this[string propertyName]
        {
            get
            {
                return string.Equals(propertyName, CLASS_PROPERTY, StringComparison.OrdinalIgnoreCase) ? ClassName : Properties[propertyName].Value;
            }
            set
            {
                if (string.Equals(propertyName, CLASS_PROPERTY, StringComparison.OrdinalIgnoreCase))
                {
                    ClassName = (string)value;
                }
                else
                {
                    Properties[propertyName].Value = value;
                }
            }
        }

        /// <summary>Reads the class definition of an object made from a path (WMI binds on first use).</summary>
        internal PropertyDataCollection Bind()
        {
            return Repository.GetClass(NamespacePath, ClassName) ?? throw new ManagementException(ManagementStatus.NotFound);
        }
    }

    /// <summary>A WMI instance (or, as <see cref="ManagementClass"/>, a class).</summary>
    public class ManagementObject : ManagementBaseObject
    {
        private ManagementScope _Scope;

        internal ManagementObject(string namespacePath, string className, PropertyDataCollection properties)
            : base(namespacePath, className, properties)
        {
        }

        public ManagementScope Scope
        {
            get { return _Scope ?? (_Scope = new ManagementScope(NamespacePath)); }
        }

        /// <summary>Writes the instance (replacing the one with the same keys) or, for a class, its definition.</summary>
        public ManagementPath Put()
        {
            if (this is ManagementClass)
            {
                Repository.PutClass(NamespacePath, ClassName, Properties);
                return new ManagementPath(NamespacePath + ":" + ClassName);
            }

            return new ManagementPath(Repository.PutInstance(NamespacePath, ClassName, Properties));
        }

        /// <summary>Deletes the class with its instances.</summary>
        public void Delete()
        {
            if (!(this is ManagementClass))
            {
                throw new NotSupportedException("The WMI stand-in deletes classes only");
            }

            Repository.DeleteClass(NamespacePath, ClassName);
        }

        /// <summary>The in-parameters of the method: null for Win32_OperatingSystem.Reboot, which takes none.</summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            Bind();
            Machine.CheckMethod(ClassName, methodName);
            return null;
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            Bind();
            Machine.CheckMethod(ClassName, methodName);
            Repository.RecordRestart(NamespacePath, ClassName, methodName);
            var result = new PropertyDataCollection();
            result.AddValue("ReturnValue", 0u, CimType.UInt32);
            return new ManagementBaseObject(NamespacePath, "__PARAMETERS", result);
        }

        public new void Dispose()
        {
            base.Dispose();
        }
    }

    /// <summary>A WMI class, named by a path ("\\.\root\cimv2:Win32_BIOS", "Win32_BIOS") or by a namespace and name.</summary>
    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
            : this(new ManagementPath(path), null)
        {
        }

        public ManagementClass(string scope, string path, ObjectGetOptions options)
            : this(new ManagementScope(scope), new ManagementPath(path), options)
        {
        }

        public ManagementClass(ManagementPath path, ObjectGetOptions options)
            : this(null, path, options)
        {
        }

        /// <summary>A class of the scope's namespace (the path's own namespace first); an empty path makes a new class.</summary>
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(path.NamespacePath ?? scope?.NamespacePath ?? ManagementScope.DEFAULT_NAMESPACE, path.ClassName,
                   string.IsNullOrEmpty(path.ClassName) ? new PropertyDataCollection() : null)
        {
        }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject(NamespacePath, ClassName, Properties.CloneDefinition());
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.GetInstances(NamespacePath, ClassName));
        }
    }

    /// <summary>Runs a "SELECT * FROM class" query in a namespace (root\cimv2 by default).</summary>
    public class ManagementObjectSearcher : Component
    {
        private static readonly Regex QUERY = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(\s+WHERE\s+.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string _NamespacePath;

        private readonly string _Query;

        public ManagementObjectSearcher(string queryString)
            : this(null, queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _NamespacePath = scope == null ? ManagementScope.DEFAULT_NAMESPACE : new ManagementScope(scope).NamespacePath;
            _Query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var match = QUERY.Match(_Query ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException(ManagementStatus.InvalidQuery);
            }

            var instances = Repository.GetInstances(_NamespacePath, match.Groups[1].Value);
            if (match.Groups[2].Success && instances.Count > 0)
            {
                throw new NotSupportedException("The WMI stand-in does not filter instances (WHERE)");
            }

            return new ManagementObjectCollection(instances);
        }
    }

    /// <summary>The instances a query or <see cref="ManagementClass.GetInstances"/> found.</summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _Instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            _Instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_Instances.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementObject>.Enumerator _Inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                _Inner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return _Inner.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return _Inner.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                _Inner.Dispose();
            }
        }
    }
}
