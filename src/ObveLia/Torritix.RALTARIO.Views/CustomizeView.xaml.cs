/*
 * Customize window whose code only loads its markup and, for right-to-left UI cultures, flips the
 * scroll viewer so its content lays out right to left.
 */
using System.Threading;
using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for CustomizeView.xaml
    /// </summary>
    public partial class CustomizeView : Torritix_Window
    {
        
        public CustomizeView()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                scrollviewer.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            
        }

        

    }
}
