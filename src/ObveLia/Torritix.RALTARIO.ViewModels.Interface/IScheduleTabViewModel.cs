/*
 * Contract for the schedule tab. It covers a schedule mode with its options, time, weekday, day of
 * month, monthly mode and week of month, plus an automation mode, retry and delay values, and
 * notification settings. Install and restart deferral settings each have their own validation
 * call.
 */
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IScheduleTabViewModel : IViewModel, INotifyPropertyChanged
    {
        List<ScheduleModeOption> ScheduleModeOptions { get; }

        DateTime Time { get; set; }

        DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Day of month is a string while weekday is an enum, so any number or range check falls to
        /// the implementer.
        /// </summary>
        string DayOfMonth { get; set; }

        ScheduleModeOption ScheduleMode { get; set; }

        MonthlyScheduleModes MonthlyScheduleMode { get; set; }

        WeekOfMonthOption WeekOfMonth { get; set; }

        bool IsScheduleModeEnabled { get; }

        bool IsAutomationModeEnabled { get; }
        bool MaxRetryAttemptsEnabled { get; }
        bool DelayDaysEnabled { get; }
        AutomationModes AutomationMode { get; set; }
        DeferUpdateOption DeferUpdate { get; set; }
        bool DisableNotification { get; set; }
        bool SystemRestartDeferral { get; set; }
        /// <summary>
        /// Deferral intervals and counts are strings. Each matching Validate method takes two flags
        /// that default to false, so a bare call passes false for both.
        /// </summary>
        string DeferRestartInterval { get; set; }
        string DeferRestartCount { get; set; }
        bool ValidateDeferRestartOption(bool isDeferRestartInterval = false, bool isDeferRestartCount = false);
        string DeferInstallInterval { get; set; }
        string DeferInstallCount { get; set; }

        bool InstallationDeferral { get; set; }

        bool ValidateInstallationDeferral(bool isDeferInstallInterval = false, bool isDeferInstallCount = false);
        /// <summary>
        /// MaxRetryAttempts is a plain int and MaxRetryOptions a read-only list; nothing in this
        /// contract ties the value to the list.
        /// </summary>
        int MaxRetryAttempts { get; set; }
        List<int> MaxRetryOptions { get; }
        string DelayDays { get; set; }

        bool RaisedByClickEvent { get; set; }


    }
}
