namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;
    
    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core;
    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// ScheduleTabViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.ScheduleTabViewModelBase" />
    public sealed class ScheduleTabViewModel : ScheduleTabViewModelBase
    {
        /// <summary>
        /// Gets a value indicating whether schedule mode is enabled.
        /// </summary>
        public bool IsScheduleModeEnabled => true;

        /// <summary>
        /// Gets a value indicating whether automation mode is enabled.
        /// </summary>
        public bool IsAutomationModeEnabled => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleTabViewModel" /> class.
        /// </summary>
        public ScheduleTabViewModel()
        {
        }
    }
}
