/*
 * Code-behind for the update view. Outside design mode it creates a logger. On right-to-left
 * cultures it mirrors the listed text elements and containers but keeps the buttons grid
 * left-to-right. On its first Loaded event it initializes the shared update view model and logs
 * that the view loaded. A button handler builds a modal ready-for-install dialog from the
 * downloaded updates held by the button's view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    public partial class UpdateView
    {
        #region Assets

        /// <summary>
        /// Declaring ILog reference
        /// </summary>
        readonly ILog _logger;

        /// <summary>
        /// Guards UpdateViewLoaded so the view model is initialized once, even though WPF can raise
        /// Loaded again when the view is re-added to the visual tree.
        /// </summary>
        private bool _isLoaded;
        #endregion
        #region Constructors
        public UpdateView()
        {
            // The logger is created only outside designer mode, so _logger stays null at design
            // time.
            if (!DesignerMode.IsEnabled)
            { 
                _logger = LogManager.GetLogger(typeof (UpdateView));
            }

            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.heading.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.warnings.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.WelcomeNoteText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.DriverUpdateText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.DriverUpdateNoteText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.DownloadReadyStatusText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.maintenance_results.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.restore_results.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.progress.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.selected.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.NoUpdatesMessageText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.RestoreAndRestartStack.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                this.ButtonsGrid.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
            Loaded += UpdateViewLoaded;
        }

        private void UpdateViewLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;

                if (_isLoaded)
                    return;
                // The flag is set before Initialize runs, so if Initialize throws, a later Loaded
                // event does not retry it; the exception is only logged.
                _isLoaded = true;
                App.Current.ViewModelLocator.UpdateViewModel.Initialize();
                _logger.Info("UpdateView Loaded");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }

        }
        #endregion

        #region event handlers
        /// <summary>
        /// Expects the sender to be a Torritix_Button whose DataContext is an UpdateViewModelBase;
        /// any other sender makes the casts throw InvalidCastException.
        /// </summary>
        private void ShowDownloadedUpdates(object sender, RoutedEventArgs e)
        {
            ReadyForInstallView readyforinstallview = new ReadyForInstallView();
            // The button view model's DownloadedUpdates collection is handed to the new dialog's
            // view model.
            ReadyForInstallViewModelBase vm= new ReadyForInstallViewModelBase(((UpdateViewModelBase)((Torritix.Clarity.Controls.Torritix_Button)sender).DataContext).DownloadedUpdates);
            readyforinstallview.DataContext = vm;
            // ShowDialog blocks this handler until the dialog is closed.
            readyforinstallview.ShowDialog();
        }
        #endregion
    }
}
