using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;

namespace Torritix.GUI.Core.Converters
{
    /// <summary>Shows a number of bytes (number or numeric string) as B, KB, MB, GB or TB.</summary>
    public class ByteSizeConverter : IValueConverter
    {
        private static readonly string[] _Units = { "B", "KB", "MB", "GB", "TB" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double size;
            if (value == null || !double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
            {
                return string.Empty;
            }

            int unit = 0;
            while (size >= 1024 && unit < _Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format(culture ?? CultureInfo.CurrentCulture, unit == 0 ? "{0:0} {1}" : "{0:0.##} {1}", size, _Units[unit]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Turns the data element of a log entry into name/value pairs.</summary>
    public static class XmlToDictionaryConverter
    {
        /// <summary>
        /// Each child element becomes an entry (element name, text); an element holding further elements is
        /// flattened with "Parent.Child" names. A missing element gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> XElementToDictionaryString(XElement element)
        {
            var result = new Dictionary<string, string>();
            if (element == null)
            {
                return result;
            }
            Add(result, string.Empty, element);
            return result;
        }

        private static void Add(Dictionary<string, string> result, string prefix, XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                string name = prefix + child.Name.LocalName;
                if (child.HasElements)
                {
                    Add(result, name + ".", child);
                    continue;
                }

                string key = name;
                for (int i = 2; result.ContainsKey(key); i++)
                {
                    key = name + i.ToString(CultureInfo.InvariantCulture);
                }
                result[key] = child.Value;
            }
        }
    }
}
