/*
 * Shows an element only when it is bound to a SideBarViewModelBase whose ModelId has
 * non-whitespace text; anything else, including null or another type, collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.Converters
{
	public class ModelIdToVisibleConverter : IValueConverter
	{
		public ModelIdToVisibleConverter()
		{
			Collapsed = Visibility.Collapsed;
			Visible = Visibility.Visible;
		}

		/// <summary>
		/// Visible and Collapsed are settable, so markup can swap the two results or use other
		/// values, for example Hidden instead of Collapsed.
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
				SideBarViewModelBase template = value as SideBarViewModelBase;
				if ((template != null) && (!string.IsNullOrWhiteSpace(template.ModelId)))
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
			return value;
		}
	}
}
