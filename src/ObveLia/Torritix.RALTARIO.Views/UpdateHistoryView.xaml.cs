/*
 * Modal update history window. The constructor gets a logger outside the designer, mirrors the
 * header and list for right-to-left cultures, and subscribes to Loaded. On Loaded, the window
 * initializes the shared UpdateHistoryViewModel from App.Current.ViewModelLocator and logs the
 * load, and the close button closes the window.
 */
using System;
using System.Threading;
using System.Windows;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for UpdateHistoryView.xaml
//  </summary>
//////////////////////////////////////
public partial class UpdateHistoryView
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// private members
    /// </summary>
    private readonly ILog _logger;

    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Constructor for Update History window
    /// </summary>
    /// 
    //////////////////////////////////////////////////////////////////////////
    public UpdateHistoryView()
    {
        // Any exception during construction is swallowed. If it is thrown before Loaded is
        // subscribed, this window never initializes the view model.
        try
        {
            if (!DesignerMode.IsEnabled)
            {
                // Outside the designer the logger is set before anything else, so the Loaded
                // handler can use it.
                _logger = LogManager.GetLogger(typeof(UpdateView));
            }

            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                header.FlowDirection = FlowDirection.RightToLeft;
                UpdateHistoryListView.FlowDirection = FlowDirection.RightToLeft;
            }

            // Initialization waits for Loaded, so the shared view model is re-initialized each
            // time a new history window is shown, not only once.
            Loaded += UpdateHistoryView_Loaded;
        }
        catch { }
    }

    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Called when the Update History View is loaded
    /// </summary>
    /// 
    //////////////////////////////////////////////////////////////////////////
    private void UpdateHistoryView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            e.Handled = true;

            //Initialize the UpdateHistoryViewModel
            App.Current.ViewModelLocator.UpdateHistoryViewModel.Initialize();

            // Logged only after Initialize returns without throwing; a failure goes to the catch
            // instead.
            _logger.Info("UpdateHistoryView Loaded");
        }
        catch (Exception ex)
        {
            _logger.Error("Exception Occurred.", ex);
        }
    }

    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// On Close Button Click
    /// </summary>
    /// 
    //////////////////////////////////////////////////////////////////////////
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        // Closing ends the ShowDialog call that opened this window.
        Close();
    }
}
