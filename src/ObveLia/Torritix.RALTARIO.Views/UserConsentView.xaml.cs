using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
	/// <summary>
	/// Interaction logic for UserConsentView.xaml
	/// </summary>
	public partial class UserConsentView : UserControl
	{
        public UserConsentView()
        {
            // Builds the controls from UserConsentView.xaml; named elements are null until then.
            this.InitializeComponent();
        }
	}
}
