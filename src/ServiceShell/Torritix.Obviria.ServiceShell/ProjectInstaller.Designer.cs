using System.ComponentModel;
using System.ServiceProcess;

namespace Torritix.Obviria.ServiceShell
{
    [RunInstaller(true)]
    public partial class ProjectInstaller
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #region Component Designer generated code

        private ServiceProcessInstaller ServiceProcessInstaller;
        private ServiceInstaller ServiceInstaller;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller = new ServiceInstaller();

            ServiceProcessInstaller.Password = null;
            ServiceProcessInstaller.Username = null;

            ServiceInstaller.Description = "Container for the torritix service modules";
            ServiceInstaller.DisplayName = "Torritix Service Shell";
            ServiceInstaller.ServiceName = "Main";

            Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.ServiceProcessInstaller,
            this.ServiceInstaller});
        }

        #endregion
    }
}
