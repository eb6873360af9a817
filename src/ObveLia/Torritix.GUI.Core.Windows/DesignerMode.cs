using System.ComponentModel;
using System.Windows;

namespace Torritix.GUI.Core.Windows
{
    /// <summary>Tells whether the code runs inside a XAML designer.</summary>
    public static class DesignerMode
    {
        public static bool IsEnabled
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
