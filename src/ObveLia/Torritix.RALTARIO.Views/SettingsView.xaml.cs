/*
 * Constructs the settings window and, when the current UI culture reads right to left, mirrors its
 * seven tabs one by one.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for SettingsView.xaml
//  </summary>
//////////////////////////////////////
public partial class SettingsView : Torritix_Window
{
    /////////////////////////////////
    //  Constructor
    /////////////////////////////////
    public SettingsView()
    {
        // Any exception from loading the XAML or setting flow direction is swallowed by the empty
        // catch, so the window is still constructed; if InitializeComponent fails, none of the
        // tabs is mirrored.
        try
        {
            InitializeComponent();

            // The check reads the calling thread's CurrentUICulture, so the layout follows
            // whatever culture that thread holds when the window is created.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                // Each tab is set on its own, so a tab added to the XAML stays left to right until
                // a line for it is added here.
                GeneralTab.FlowDirection              = FlowDirection.RightToLeft;
                UpdSettingsTab.FlowDirection          = FlowDirection.RightToLeft;
                UpdFilterTab.FlowDirection            = FlowDirection.RightToLeft;
                ImportExportTab.FlowDirection         = FlowDirection.RightToLeft;
                ADRTab.FlowDirection                  = FlowDirection.RightToLeft;
                BIOSTab.FlowDirection                 = FlowDirection.RightToLeft;
                TPLTab.FlowDirection                  = FlowDirection.RightToLeft;
            }
        }
        catch { }
    }
}
