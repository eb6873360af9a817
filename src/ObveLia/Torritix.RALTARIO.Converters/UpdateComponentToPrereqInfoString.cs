/*
 * Builds the note shown for an update that must be installed before another one; every other
 * input, null included, gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(UpdateComponentViewModel), typeof(string))]
    public class UpdateComponentToPrereqInfoString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            UpdateComponentViewModel update = value as UpdateComponentViewModel;
            if (update != null && update.IsPrerequisite)
            {
                // The format gets two arguments: {0} is the display version of the update this one
                // is a prerequisite for, and {1} is this update's own display version.
                result = string.Format(
                    App.LoadResource<string>("localPrereqInfoFormat"),
                    update.Info.PrerequisiteFor.DisplayVersion,
                    update.Info.DisplayVersion
                );
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
