using System.Windows;

using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ReadyForInstallView.xaml
    /// </summary>
    public partial class ReadyForInstallView : Torritix_Window
    {
        public ReadyForInstallView()
        {
            InitializeComponent();

            //Do not remove. Required for some of the Localized Language.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                // Only the header and grid are flipped, and only at construction. If the UI
                // culture changes after the window opens, its direction stays as it was.
                this.header.FlowDirection = FlowDirection.RightToLeft;
                this.ReadyforInstallGrid.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void TorritixCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
