/*
 * Defines an attached bool property that locks a FrameworkElement when settings are configured
 * through ADMX policy. Whenever the property's value changes, the element is disabled if
 * AdmxHelper.IsADMXConfigured is true and enabled otherwise.
 */
using System;
using System.Windows;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.Extentions
{
    public class AdmxExtension : DependencyObject
    {
        /// <summary>
        /// Registered under the name AdmxOnlyEdit with default false. Setting it to false on an
        /// element is no change and does not run the callback; setting it to true does.
        /// </summary>
        public static readonly DependencyProperty AdmxOnlyEditProperty =
                    DependencyProperty.RegisterAttached("AdmxOnlyEdit", typeof(bool), typeof(AdmxExtension), new PropertyMetadata(false, new PropertyChangedCallback(AdmxOnlyEditable)));

        public static bool GetAllowOnlyAdmx(DependencyObject obj)
        {
            return (bool)obj.GetValue(AdmxOnlyEditProperty);
        }

        public static void SetAllowOnlyAdmx(DependencyObject obj, bool value)
        {
            obj.SetValue(AdmxOnlyEditProperty, value);
        }

        /// <summary>
        /// The new value in e is not read. An exception from AdmxHelper counts as not configured
        /// and leaves the element enabled.
        /// </summary>
        private static void AdmxOnlyEditable(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement)
            {
                FrameworkElement elem = (FrameworkElement)d;
                if (elem != null)
                {
                    bool adminlock = false;
                    try
                    {
                        //check admin lock enabled or not
                        adminlock = AdmxHelper.IsADMXConfigured;
                    }
                    catch (Exception)
                    {
                    }
                    elem.IsEnabled = !adminlock;
                }
            }
        }
    }
}
