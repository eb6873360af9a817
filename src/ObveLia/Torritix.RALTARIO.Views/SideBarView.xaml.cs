/*
 * Side bar control whose three buttons open the update history, system details and activity log
 * dialogs modally. Each click handler reads IsAppIdle from the DataContext cast to
 * ISideBarViewModel and opens its dialog only when that value is false. Before showing a dialog,
 * the handler clears App.IsRunningUnattended, and two of the handlers also reset an export
 * validation message on a view model taken from App.Current.ViewModelLocator. Exceptions in the
 * handlers are logged through _logger, which is set only outside the designer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for SideBarView.xaml
//  </summary>
//////////////////////////////////////
public partial class SideBarView : UserControl
{
    ////////////////////////////////
    //  Private member variables
    ////////////////////////////////
    private readonly ILog _logger;

    ////////////////////////////////
    //  Constructor
    ////////////////////////////////
    public SideBarView()
    {
        if (!DesignerMode.IsEnabled)
        {
            _logger = LogManager.GetLogger(typeof(SideBarView));
        }

        InitializeComponent();

        if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
        {
            // Only lastinfo is mirrored; the rest of the side bar keeps its default flow
            // direction.
            lastinfo.FlowDirection = FlowDirection.RightToLeft;
        }
    }

    ////////////////////////////////
    //  Properties
    ////////////////////////////////
    public bool IsAppIdle => ((ISideBarViewModel)DataContext).IsAppIdle;

    ////////////////////////////////
    //  System callback methods
    ////////////////////////////////
    private void btnUpdateHistory_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the dialog only when IsAppIdle is false. A null DataContext throws a
            // NullReferenceException and a DataContext of another type throws an
            // InvalidCastException, and both end in the catch.
            if (!IsAppIdle)
            {
                // Update the app running status
                App.IsRunningUnattended = false;

                UpdateHistoryView updateHistoryView = new UpdateHistoryView();
                // ShowDialog blocks this handler until the history window closes.
                updateHistoryView.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            // Logging here keeps a failed dialog launch from escaping the click handler.
            _logger.Error("Exception Occurred.", ex);
        }
    }

    private void btnSystemInformation_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!IsAppIdle)
            {
                // Reset Export System Information failure message if any
                App.Current.ViewModelLocator.SystemDetailsViewModel.SystemDetailsExportPathValidationMessage = string.Empty;

                // Update the app running status
                App.IsRunningUnattended = false;

                // Fetch the system details only when the dialog is launched.
                if (!App.Current.ViewModelLocator.SystemDetailsViewModel.IsLoading)
                {
                    // The fetch is skipped while IsLoading is true, so a second click during a
                    // load starts no second fetch, but the dialog below still opens.
                    App.Current.ViewModelLocator.SystemDetailsViewModel.GetInventoryData();
                }

                SystemDetailsView systemDetailsView = new SystemDetailsView();
                // Modal, so the side bar cannot be clicked again until this window closes.
                systemDetailsView.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            // Also catches failures thrown by GetInventoryData, since it runs inside the same try.
            _logger.Error("Exception Occurred.", ex);
        }
    }

    private void btnActivityLog_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!IsAppIdle)
            {
                // Reset Export Activity Log failure message if any
                App.Current.ViewModelLocator.ActivityLogViewModel.ActivityExportPathValidationMessage = string.Empty;

                // Update the app running status
                App.IsRunningUnattended = false;

                ActivityLogView activityLogView = new ActivityLogView();
                activityLogView.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Exception Occurred.", ex);
        }
    }
}
