/*
 * Constructs the setup window, getting a logger only outside the designer and mirroring the header
 * and main grid for right-to-left cultures.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views;

//////////////////////////////////////
//  <summary>
//  Interaction logic for SetupView.xaml
//  </summary>
//////////////////////////////////////
public partial class SetupView : Torritix_Window
{
    ////////////////////////////////
    //  Private member variables
    ////////////////////////////////
    private readonly ILog _logger;

    ////////////////////////////////
    //  Constructor
    ////////////////////////////////
    public SetupView()
    {
        // At design time _logger stays null, so nothing that logs can safely run in the designer.
        if (!DesignerMode.IsEnabled)
        {
            _logger = LogManager.GetLogger(typeof(SetupView));
        }

        InitializeComponent();

        // This runs after InitializeComponent because that call assigns the named elements header
        // and SetupViewGrid; before it, they are null.
        if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
        {
            header.FlowDirection = FlowDirection.RightToLeft;
            SetupViewGrid.FlowDirection = FlowDirection.RightToLeft;
        }
    }
}
