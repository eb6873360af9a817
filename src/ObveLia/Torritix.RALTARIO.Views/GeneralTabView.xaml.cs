/*
 * General settings tab whose code only loads its markup. For right-to-left UI cultures it flips
 * the download location, update source location and internet proxy sections, each grid together
 * with its title text, plus the catalog source view.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for GeneralTabView.xaml
    /// </summary>
    public partial class GeneralTabView : UserControl
    {
        public GeneralTabView()
        {
            try
            {
                InitializeComponent();
                // Unlike DownloadLocationView, this view flips the download location grid itself
                // instead of keeping it left to right.
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    this.DownloadLocationGrid.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.DownloadLocationTitleText.FlowDirection = System.Windows.FlowDirection.RightToLeft;

                    this.UpdateSourceLocationGrid.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.UpdateSourceLocationTitleText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.catalogSourceView.FlowDirection = System.Windows.FlowDirection.RightToLeft;

                    this.InternetProxyGrid.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.InternetProxyTitleText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                }
            }
            catch { }
        }
    }
}
