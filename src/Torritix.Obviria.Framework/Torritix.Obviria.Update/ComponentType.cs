using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The catalog value of a component type (e.g. "BIOS", "DRVR", "FRMW", "APAC").
    /// </summary>
    [DataContract(Name = "ComponentTypeValue")]
    [Serializable]
    public class ComponentTypeValue
    {
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        public ComponentTypeValue() { }

        public ComponentTypeValue(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Type of an update component: the catalog value and its display name. Two types are equal when their values are.
    /// </summary>
    [DataContract(Name = "ComponentType")]
    [Serializable]
    public class ComponentType : IEquatable<ComponentType>
    {
        public static readonly ComponentType Bios = new ComponentType("BIOS", "BIOS");
        public static readonly ComponentType Driver = new ComponentType("DRVR", "Driver");
        public static readonly ComponentType Firmware = new ComponentType("FRMW", "Firmware");
        public static readonly ComponentType Application = new ComponentType("APAC", "Application");

        /// <summary>The catalog value (e.g. "DRVR").</summary>
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        /// <summary>The display name (e.g. "Driver").</summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        public ComponentType() { }

        public ComponentType(string value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Creates the type of a catalog value; a known value keeps its display name when none is given.
        /// </summary>
        public static ComponentType Create(ComponentTypeValue value, string display)
        {
            var text = value?.Value;
            if (string.IsNullOrEmpty(display))
            {
                foreach (var known in new[] { Bios, Driver, Firmware, Application })
                {
                    if (string.Equals(known.Value, text, StringComparison.OrdinalIgnoreCase))
                    {
                        display = known.Name;
                    }
                }
            }
            return new ComponentType(text, display ?? text);
        }

        public bool Equals(ComponentType other)
        {
            return other is not null && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ComponentType);
        }

        public override int GetHashCode()
        {
            return (Value ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(ComponentType left, ComponentType right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(ComponentType left, ComponentType right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// The catalog value of a category (e.g. "BI", "FW", "AP").
    /// </summary>
    [DataContract(Name = "CategoryValue")]
    [Serializable]
    public class CategoryValue
    {
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        public CategoryValue() { }

        public CategoryValue(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Category of an update component: the catalog value and its display name. Equal when the values are.
    /// </summary>
    [DataContract(Name = "Category")]
    [Serializable]
    public class Category : IEquatable<Category>
    {
        public static readonly Category Bios = new Category("BI", "BIOS");
        public static readonly Category Firmware = new Category("FW", "Firmware");
        public static readonly Category Application = new Category("AP", "Application");

        [DataMember(Name = "Value")]
        public string Value { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        public Category() { }

        public Category(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public static Category Create(CategoryValue value, string display)
        {
            return new Category(value?.Value, display ?? value?.Value);
        }

        public bool Equals(Category other)
        {
            return other is not null && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Category);
        }

        public override int GetHashCode()
        {
            return (Value ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(Category left, Category right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Category left, Category right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Criticality of an update; the values are those of the catalog's Criticality@value.
    /// </summary>
    [DataContract(Name = "Criticality")]
    public enum Criticality
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Recommended = 1,
        [EnumMember] Urgent = 2,
        [EnumMember] Optional = 3,
        [EnumMember] Security = 4
    }
}
