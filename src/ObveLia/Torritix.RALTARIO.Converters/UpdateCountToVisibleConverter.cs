/*
 * Gives Visible for a non-empty List of UpdateComponentViewModel. It gives Collapsed for an empty
 * list, for null, and for any other kind of collection, since the as cast accepts only List and
 * its subclasses. Deriving from MarkupExtension lets markup create the converter inline instead of
 * declaring it as a resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class UpdateCountToVisibleConverter : MarkupExtension, IValueConverter
    {
        public UpdateCountToVisibleConverter()
        {
            Collapsed = Visibility.Collapsed;
            Visible = Visibility.Visible;
        }

        /// <summary>
        /// Settable, so markup can choose other Visibility values for the two outcomes.
        /// </summary>
        public Visibility Visible
        {
            get;
            set;
        }

        public Visibility Collapsed
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                List<UpdateComponentViewModel> list = value as List<UpdateComponentViewModel>;
                if (list != null && list.Count > 0)
                {
                    return Visible;
                }
                else
                {
                    return Collapsed;
                }
            }
            catch
            {
                return Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning the instance itself is what makes the inline markup use work.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
