/*
 * Window listing activity log entries. Each time it loads, it asks the shared activity log view
 * model to refresh, so the list is rebuilt whenever the window appears. Each entry's info button
 * opens a modal ActivityLogInfoView bound to that entry's data. A sort handler re-sorts the list's
 * default collection view from the list's own sort settings.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ActivityLogView.xaml
    /// </summary>
    public partial class ActivityLogView : Torritix_Window
    {
        /// <summary>
        /// Stays null in designer mode, because the logger is only created at runtime.
        /// </summary>
        readonly ILog _logger;

        public ActivityLogView()
        {
            if (!DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof(ActivityLogView));
            }

            InitializeComponent();

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                ActivityLogTopGrid.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.ActivityLogMiddleGrid.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            this.Loaded += ActivityLogView_Loaded;
        }

        private void ActivityLogView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;

                App.Current.ViewModelLocator.ActivityLogViewModel.RefreshActivityLog();

                _logger.Info("ActivityLogView Loaded");
            }
            catch (Exception exception)
            {
                _logger.Error("Exception Occurred.", exception);
            }
        }        

        #region Events
        void btnShowMoreInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ActivityLogInfoView activityLogInfoView = new ActivityLogInfoView();
                // The button's DataContext is the row item it sits in, so the dialog binds to that
                // single log entry.
                activityLogInfoView.DataContext = (sender as Torritix_IconButton).DataContext;
                activityLogInfoView.ShowDialog();
            }
            catch (Exception exception)
            {
                _logger.Error("Exception Occurred.", exception);
            }
        }
        #endregion

        #region Member functions

        private void OnSourceUpdate(object sender, RoutedEventArgs e)
        {
            // Sorting acts on the default view, which every control bound to the same ItemsSource
            // shares.
            var viewImpl = CollectionViewSource.GetDefaultView(ActivityListView.ItemsSource);


            // Clearing first keeps exactly one sort description, so repeated updates replace the
            // order instead of adding secondary sort keys.
            viewImpl.SortDescriptions.Clear();
            viewImpl.SortDescriptions.Add(
                new SortDescription(ActivityListView.SortBy,
                                    ActivityListView.SortDirection.Value));

        }

        private void Torritix_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
