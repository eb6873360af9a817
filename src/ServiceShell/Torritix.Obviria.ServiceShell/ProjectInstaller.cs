/*
 * Installer class whose constructor runs the designer InitializeComponent, which adds the process
 * and service installers.
 */
using System.Configuration.Install;

namespace Torritix.Obviria.ServiceShell
{
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
