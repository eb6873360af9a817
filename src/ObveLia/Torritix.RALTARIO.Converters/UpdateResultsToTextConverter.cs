/*
 * Turns an UpdateResult into status text for a one-way binding, using localized resource strings.
 * When Succeeded and Total are both zero, one whole message is returned. Otherwise up to four
 * parts are appended in a fixed order: success count, restart notice, failure count and re-attempt
 * count.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(UpdateResult), typeof(string))]
    public class UpdateResultsToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = string.Empty;

            // The as cast gives null for both a null value and a value of another type, so either
            // case returns the empty string.
            UpdateResult results = value as UpdateResult;
            if (results != null)
            {
                // With zero successes out of zero total there are no counts to show, so one
                // message is returned at once: the reboot message if a restart is required,
                // otherwise the applied message.
                if (results.Succeeded == 0 && results.Total == 0)
                {
                    return results.IsRestartRequired ? App.LoadResource<string>("localSystemRebootMessage") : App.LoadResource<string>("localSystemUpdatesApplied");
                }

                if (results.Succeeded != 0)
                {
                    // Succeeded and Total fill the format's first two placeholders, for example 3
                    // and 5.
                    text += string.Format(App.LoadResource<string>("localUpdateResultSuccessFormat"), results.Succeeded, results.Total);
                }

                if (results.IsRestartRequired)
                {
                    // The restart text is fetched with FindResource and padded with spaces so it
                    // follows the success sentence.
                    text += string.Format(" {0} ", App.Current.FindResource("localUpdateResultRebootRequired"));
                }

                if (!results.AllSuccessful)
                {
                    // Each later part starts on its own line.
                    text += Environment.NewLine;
                    text += string.Format(App.LoadResource<string>("localUpdateResultFailedFormat"), results.Failed);
                }

                if (results.ReAttempt != 0)
                {
                    text += Environment.NewLine;
                    text += string.Format(App.LoadResource<string>("localUpdateResultReAttemptFormat"), results.ReAttempt);
                }
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported; a binding that writes back reaches
            // this throw.
            throw new NotSupportedException();
        }
    }
}
