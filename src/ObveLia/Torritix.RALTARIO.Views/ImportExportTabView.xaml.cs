/*
 * Import and export settings tab with no code beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ImportExportTabView.xaml
    /// </summary>
    public partial class ImportExportTabView : UserControl
    {
        public ImportExportTabView()
        {
            InitializeComponent();
        }       
    }
}
