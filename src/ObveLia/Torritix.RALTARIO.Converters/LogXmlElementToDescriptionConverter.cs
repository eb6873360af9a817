/*
 * Maps log element names and a few known element values to localized strings through a static
 * name-to-resource-key table built once per process. Convert looks the incoming text up in the
 * table and then in the application resources. Whenever either step fails it hands back its input
 * unchanged, so unknown names still show as raw text. Element names and element values share one
 * table, so a value such as Success is translated no matter which element it came from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LogXmlElementToDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// The static constructor runs once, before the first use of the class. Dictionary.Add
        /// throws on a repeated key, and the empty catch then keeps whatever entries were added
        /// before the failure. A name clash between two of the enums therefore silently drops every
        /// entry after it.
        /// </summary>
        static LogXmlElementToDescriptionConverter()
        {
            try
            {
                if (__mapping == null)
                {
                    __mapping = new Dictionary<string, string>();
                    __mapping.Add(LogXmlElements.Category.ToString(), "localFieldCategory");
                    __mapping.Add(LogXmlElements.Criticality.ToString(), "localFieldCriticality");
                    __mapping.Add(LogXmlElements.Data.ToString(), "localFieldData");
                    __mapping.Add(LogXmlElements.Date.ToString(), "localFieldDate");
                    __mapping.Add(LogXmlElements.Description.ToString(), "localFieldDescription");
                    __mapping.Add(LogXmlElements.Error.ToString(), "localFieldError");
                    __mapping.Add(LogXmlElements.ErrorCode.ToString(), "localFieldErrorCode");
                    __mapping.Add(LogXmlElements.ExitCode.ToString(), "localFieldExitCode");
                    __mapping.Add(LogXmlElements.Framework.ToString(), "localFieldFramework");
                    __mapping.Add(LogXmlElements.Name.ToString(), "localFieldName");
                    __mapping.Add(LogXmlElements.Process.ToString(), "localFieldProcess");
                    __mapping.Add(LogXmlElements.Reboot.ToString(), "localFieldReboot");
                    __mapping.Add(LogXmlElements.ReleaseID.ToString(), "localFieldReleaseId");
                    __mapping.Add(LogXmlElements.Size.ToString(), "localFieldSize");
                    __mapping.Add(LogXmlElements.Status.ToString(), "localFieldStatus");
                    __mapping.Add(LogXmlElements.Type.ToString(), "localFieldType");
                    __mapping.Add(LogXmlElements.UpdateType.ToString(), "localFieldUpdateType");
                    __mapping.Add(LogXmlElements.VendorVersion.ToString(), "localFieldVersion");
                   
                    // Values for LogXmlElements.Type
                    __mapping.Add(LogXmlType.Download.ToString(), "localInfoTypeDownload");
                    __mapping.Add(LogXmlType.Hidden.ToString(), "localInfoTypeHidden");
                    __mapping.Add(LogXmlType.Install.ToString(), "localInfoTypeInstall");
                    __mapping.Add(LogXmlType.Log.ToString(), "localInfoTypeLog");

                    // Values for LogXmlElements.Status
                    __mapping.Add(LogDataStatus.Success.ToString(), "localInfoStatusSuccess");

                    __mapping.Add(LogDataStatus.Failed.ToString(), "localInfoStatusFailed");

                    // Values for LogXmlElements.Reboot
                    __mapping.Add(LogDataYesNo.Yes.ToString(), "localInfoYes");
                    __mapping.Add(LogDataYesNo.No.ToString(), "localInfoNo");


                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Example: the text Status becomes the resource under localFieldStatus, while Pending,
        /// absent from the table, raises KeyNotFoundException and comes back as Pending. Null or
        /// empty input is returned as given, without a lookup.
        /// </summary>
        public object Convert(object key, Type targetType, object parameter, CultureInfo culture)
        {
            string inValue = key == null ? null : key.ToString();
            string resourceKey;
            object outValue;
            if (!string.IsNullOrEmpty(inValue))
            {
                try
                {
                    resourceKey = __mapping[inValue];
                    // FindResource throws when the key is missing from the resources, and the
                    // catch treats that the same as a missing table entry.
                    outValue = (string)Application.Current.FindResource(resourceKey);
                }
                catch
                {
                    // Returns the original object rather than its string form, so a non-string
                    // input keeps its type.
                    outValue = key;
                }
            }
            else
            {
                return key;
            }
            return outValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so the table is always
        /// null when the constructor checks it, and it gets built there.
        /// </summary>
        private static Dictionary<string, string> __mapping = null;
    }
}
