/*
 * Picks the device picture for a SystemType from the application resources: Desktop,
 * DesktopPostSales and Server get the desktop image, and every other value gets the laptop image.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.Converters
{
    [ValueConversion(typeof(SystemType), typeof (BitmapImage))]
    public class SystemTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage img = null;
            try
            {
                // A value that is not a SystemType throws here and falls through to the laptop
                // image in the catch.
                SystemType sysType = (SystemType)value;
                string key = string.Empty;
                switch (sysType)
                {
                    case SystemType.Desktop:
                    case SystemType.DesktopPostSales:
                    case SystemType.Server:
                        key = "ImageTorritixDesktop";
                        break;
                    default:
                        key = "ImageTorritixLaptop";
                        break;
                }
                // FindResource throws for a missing key. The fallback uses TryFindResource, which
                // returns null instead, so this method can hand back null but does not throw from
                // the catch path.
                img = Application.Current.FindResource(key) as BitmapImage;
            }
            catch (Exception)
            {
                img = Application.Current.TryFindResource("ImageTorritixLaptop") as BitmapImage;
            }
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
