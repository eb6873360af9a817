/*
 * Modal window that shows system details. It mirrors its header, list, warning, progress and
 * validation parts for right-to-left cultures, closes when its button is clicked, and re-applies
 * the list's template each time bound data reaches the list.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Effects;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for SystemDetailsView.xaml
//  </summary>
//////////////////////////////////////
public partial class SystemDetailsView
{
    //////////////////////////////////
    //  Constructor
    //////////////////////////////////
    public SystemDetailsView()
    {
        InitializeComponent();

        // Runs after InitializeComponent, which assigns the five named elements set below.
        if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
        {
            header.FlowDirection = FlowDirection.RightToLeft;
            list.FlowDirection = FlowDirection.RightToLeft;
            inventory_warning.FlowDirection = FlowDirection.RightToLeft;
            progress.FlowDirection = FlowDirection.RightToLeft;
            validationMessage.FlowDirection = FlowDirection.RightToLeft;
        }
    }

    //////////////////////////////////////
    //  System callback methods
    //////////////////////////////////////
    private void Torritix_Button_Click(object sender, RoutedEventArgs e)
    {
        // Close also ends the ShowDialog call in the side bar that opened this window.
        Close();
    }

    private void list_TargetUpdated(object sender, DataTransferEventArgs e)
    {
        // TargetUpdated fires only for bindings marked NotifyOnTargetUpdated. Each time bound data
        // arrives, this re-runs the list's OnApplyTemplate so that whatever the override sets up
        // is redone for the new data.
        list.OnApplyTemplate();
    }
}
