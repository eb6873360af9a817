// Stand-in for System.Management (WMI): properties, paths, scopes, options and errors, as far as the product uses
// them (see ManagementObject.cs).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Management
{
    /// <summary>The properties of a class (with their types and key qualifiers) or of an instance.</summary>
    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _Properties = new List<PropertyData>();

        internal PropertyDataCollection()
        {
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                return _Properties.FirstOrDefault(property => string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                       ?? throw new ManagementException(ManagementStatus.NotFound);
            }
        }

        public void Add(string propertyName, CimType propertyType, bool isArray)
        {
            AddValue(propertyName, null, propertyType);
        }

        internal PropertyData AddValue(string propertyName, object value, CimType propertyType)
        {
            var property = new PropertyData(propertyName, value, propertyType);
            _Properties.Add(property);
            return property;
        }

        /// <summary>The same properties (types and keys) without values: a new instance of the class.</summary>
        internal PropertyDataCollection CloneDefinition()
        {
            var clone = new PropertyDataCollection();
            foreach (var property in _Properties)
            {
                clone.AddValue(property.Name, null, property.Type).Qualifiers.IsKey = property.Qualifiers.IsKey;
            }
            return clone;
        }

        public PropertyDataEnumerator GetEnumerator()
        {
            return new PropertyDataEnumerator(_Properties.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class PropertyDataEnumerator : IEnumerator
        {
            private List<PropertyData>.Enumerator _Inner;

            internal PropertyDataEnumerator(List<PropertyData>.Enumerator inner)
            {
                _Inner = inner;
            }

            public PropertyData Current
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
        }
    }

    /// <summary>A property: name, CIM type, value and qualifiers.</summary>
    public class PropertyData
    {
        internal PropertyData(string name, object value, CimType type)
        {
            Name = name;
            Value = value;
            Type = type;
            Qualifiers = new QualifierDataCollection();
        }

        public string Name { get; }

        public object Value { get; set; }

        public CimType Type { get; }

        public QualifierDataCollection Qualifiers { get; }
    }

    /// <summary>The qualifiers of a property; the stand-in keeps the one WMI gives a meaning to here, "Key".</summary>
    public class QualifierDataCollection
    {
        internal QualifierDataCollection()
        {
        }

        internal bool IsKey { get; set; }

        public void Add(string qualifierName, object qualifierValue)
        {
            if (string.Equals(qualifierName, "Key", StringComparison.OrdinalIgnoreCase))
            {
                IsKey = Convert.ToBoolean(qualifierValue);
            }
        }
    }

    /// <summary>CIM types of properties (the values of .NET Framework's enumeration).</summary>
    public enum CimType
    {
        None = 0,
        SInt32 = 3,
        String = 8,
        UInt16 = 18,
        UInt32 = 19,
    }

    /// <summary>
    /// A WMI path: "\\server\namespace:class", "namespace:class", a class name alone, or a namespace alone.
    /// </summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path ?? string.Empty;
            var colon = Path.IndexOf(':');
            if (colon >= 0)
            {
                NamespacePath = ManagementScope.Normalize(Path.Substring(0, colon));
                ClassName = Path.Substring(colon + 1);
            }
            else if (Path.Contains("\\"))
            {
                NamespacePath = ManagementScope.Normalize(Path);
            }
            else
            {
                ClassName = Path;
            }
        }

        public string Path { get; }

        internal string NamespacePath { get; }

        internal string ClassName { get; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>A namespace of this machine's WMI ("\\.\root\cimv2", "root\default").</summary>
    public class ManagementScope
    {
        internal const string DEFAULT_NAMESPACE = @"root\cimv2";

        public ManagementScope(string path)
        {
            NamespacePath = Normalize(path);
            Options = new ConnectionOptions();
        }

        internal string NamespacePath { get; }

        public ConnectionOptions Options { get; set; }

        /// <summary>The namespace without the server part ("\\." or "\\host") and outer backslashes.</summary>
        internal static string Normalize(string path)
        {
            path = path ?? string.Empty;
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                var server = path.IndexOf('\\', 2);
                path = server < 0 ? string.Empty : path.Substring(server);
            }
            path = path.Trim('\\');
            return path.Length == 0 ? DEFAULT_NAMESPACE : path;
        }
    }

    public abstract class ManagementOptions
    {
    }

    /// <summary>Options of a connection; the stand-in grants every privilege.</summary>
    public class ConnectionOptions : ManagementOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ObjectGetOptions : ManagementOptions
    {
        public ObjectGetOptions(ManagementNamedValueCollection context, TimeSpan timeout, bool useAmendedQualifiers)
        {
        }
    }

    public class InvokeMethodOptions : ManagementOptions
    {
    }

    public class ManagementNamedValueCollection : NameObjectCollectionBase
    {
    }

    /// <summary>WMI's error codes, as far as the stand-in reports them.</summary>
    public enum ManagementStatus
    {
        NotFound = unchecked((int)0x80041002),
        InvalidNamespace = unchecked((int)0x8004100E),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
    }

    /// <summary>A WMI error.</summary>
    public class ManagementException : SystemException
    {
        public ManagementException()
        {
        }

        internal ManagementException(ManagementStatus errorCode)
            : base(Describe(errorCode))
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; }

        private static string Describe(ManagementStatus errorCode)
        {
            switch (errorCode)
            {
                case ManagementStatus.NotFound: return "Not found ";
                case ManagementStatus.InvalidNamespace: return "Invalid namespace ";
                case ManagementStatus.InvalidQuery: return "Invalid query ";
                default: return "Invalid method ";
            }
        }
    }
}
