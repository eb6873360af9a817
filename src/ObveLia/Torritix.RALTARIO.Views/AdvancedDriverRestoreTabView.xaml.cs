/*
 * User control for the advanced driver restore tab. For right-to-left UI cultures its only code
 * flips the scroll viewer, and with it the content inside, to right to left.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for AdvancedDriverRestoreTabView.xaml
    /// </summary>
    public partial class AdvancedDriverRestoreTabView : UserControl
    {
        public AdvancedDriverRestoreTabView()
        {
            this.InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.scrollView.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }
    }
}
