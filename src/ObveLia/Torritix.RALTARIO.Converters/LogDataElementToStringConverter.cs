/*
 * Turns one key/value pair from a log entry into display text: Size values go through
 * ByteSizeConverter, Status and Reboot values through LogXmlElementToDescriptionConverter's
 * resource lookup, and every other key shows its value as is. Any failure yields the localized
 * unknown text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LogDataElementToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing a null or a value of another type throws here, and the catch below
                // turns that into the unknown text.
                KeyValuePair<string, string> keyValuePair = (KeyValuePair<string, string>)value;
                if (keyValuePair.Key == LogXmlElements.Size.ToString())
                {
                    ByteSizeConverter converter = new ByteSizeConverter();
                    return converter.Convert(keyValuePair.Value, typeof(string), null, culture);
                }
                else if (keyValuePair.Key == LogXmlElements.Status.ToString() || keyValuePair.Key == LogXmlElements.Reboot.ToString())
                {
                    LogXmlElementToDescriptionConverter converter = new LogXmlElementToDescriptionConverter();
                    return converter.Convert(keyValuePair.Value, typeof(string), null, culture);
                }
                else
                {
                    return keyValuePair.Value;
                }
            }
            catch
            {
                // FindResource throws if localUnknown is missing from the application resources,
                // and nothing in this method catches that second exception.
                return (string)Application.Current.FindResource("localUnknown");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
