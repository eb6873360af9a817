/*
 * Download location control. In right-to-left cultures it keeps its grid left to right while its
 * description, validation message and path text run right to left. SetFocus puts keyboard focus on
 * the path box and scrolls the validation message into view. It does this at once when the General
 * settings tab is selected, and otherwise waits for the control's next Loaded event.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for DownloadLocationView.xaml
    /// </summary>
    public partial class DownloadLocationView : UserControl
    {
        public DownloadLocationView()
        {
            try
            {
                InitializeComponent();
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    this.DownloadLocationGrid.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                    this.downloadLocationDesc.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.validationMessage.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                    this.downloadLocation.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                }
            }
            catch
            { }
        }

        #region Member Functions

        public void SetFocus()
        {
            if (App.Current.ViewModelLocator.SettingsViewModel.SelectedTab == Torritix.GUI.Core.Constants.SettingsTab.General)
            {
                SetFocusEventHandler(null,null);
            }
            else
            {
                this.Loaded += SetFocusEventHandler;
            }
        }

        private void SetFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes a deferred focus run only once per SetFocus call.
            this.Loaded -= SetFocusEventHandler;
            downloadLocation.Focus(); 
            this.validationMessage.BringIntoView();
        }

        #endregion
    }
}
