/*
 * Main window exposed through a static Instance. The constructor records each new window as the
 * instance, so the getter can create one on first use and return it. When the pointer leaves, the
 * window takes keyboard focus and drops Topmost.
 */
using System;
using System.Windows;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO
{
    public partial class MainWindow
    {
        private readonly ILog _logger;
        private static MainWindow _instance;

        public static MainWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    new MainWindow();
                }
                return _instance;
            }
        }

        public MainWindow()
        {
            if (!DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof(MainWindow));
            }
            InitializeComponent();
            WindowStackId = "MainWindow";
            _instance = this;
            MouseLeave += MainWindowMouseLeft;
        }

        private void MainWindowMouseLeft(object sender, EventArgs e)
        {
            _logger.Info("Event handler mouse left");
            Focusable = true;
            Focus();
            // Clearing Topmost lets other windows stack above this one once the pointer has left.
            Topmost = false;
        }
    }

}
