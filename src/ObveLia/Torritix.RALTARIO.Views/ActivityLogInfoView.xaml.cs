/*
 * Code-behind for a dialog showing one activity log entry; it mirrors only the header for
 * right-to-left UI cultures and closes on its button.
 */
using System.Threading;
using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ActivityLogInfoView.xaml
    /// </summary>
    public partial class ActivityLogInfoView : Torritix_Window
    {
        public ActivityLogInfoView()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                header.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Closing returns control to the ShowDialog caller.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
