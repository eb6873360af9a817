/*
 * Code-behind that loads the view's markup, switches its header and body text to right-to-left
 * flow when the current UI culture is right-to-left, and handles a close-button click.
 */
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    public partial class InvalidSystemManufacturerView
    {
        public InvalidSystemManufacturerView()
        {
            InitializeComponent();

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.HeaderTitleText.FlowDirection = FlowDirection.RightToLeft;
                this.BodyText.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            THIS.Close();
        }
    }
}
