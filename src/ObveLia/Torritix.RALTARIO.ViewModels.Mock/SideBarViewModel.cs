/*
 * Fills the sidebar base properties with fixed sample device, version and OS values. It then
 * builds the feedback link from them.
 */
namespace Torritix.RALTARIO.ViewModels.Mock
{
    using System;
    using System.Threading;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Interface;
    using Torritix.GUI.Core;
    using System.Windows;

    /// <summary>
    /// Provides a mock SideBarViewModel.
    /// </summary>
    public sealed class SideBarViewModel : SideBarViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SideBarViewModel"/> class.
        /// </summary>
        public SideBarViewModel()
        {
            this.ModelName = "Precision 7510";
            this.ServiceTag = "7W35N62";
            this.LastCheckForUpdates = DateTime.Now;
            this.LastInstallUpdates = DateTime.Now;
            this.AppLanguageId = 1;
            this.IsAppIdle = false;
            this.Version = "versioTest";

            this.ModelValue = "Test";
            // Svctag is a copy of ServiceTag, so both show the same sample tag.
            this.Svctag = this.ServiceTag;
            this.Bios = "bios";
            this.OsInfo = "osInfo";
            // Uses the running thread's UI culture name, such as "en-US", so this value is not
            // fixed like the others.
            this.OsLanguageSetting = Thread.CurrentThread.CurrentUICulture.Name;

            // The configured format string receives seven arguments in this order, indexes 0 to 6:
            // language id, version, model, service tag, BIOS, OS info and OS language. Every one
            // must be assigned above, because their values are read at this point.
            this.FeedbackLinkUrl = string.Format(
                Torritix.App.Core.Configuration.RALTARIOCfg.FeedbackURL,
                this.AppLanguageId,
                this.Version,
                this.ModelName,
                this.ServiceTag,
                this.Bios,
                this.OsInfo,
                this.OsLanguageSetting);
        }
    }
}
