/*
 * Backs a scheduling settings tab. Most properties read and write Settings.Schedule or
 * Settings.General through UpdateViewSetting, and the list properties supply drop-down choices.
 * The class listens to its own PropertyChanged event and re-checks the install-deferral and
 * restart-deferral interval and count fields on each change, publishing results in four message
 * properties. Choosing Automatic mode, turning notifications off, or the Unchecked handler switch
 * off deferral options whose values fail the same checks. Two text-input handlers filter
 * keystrokes for numeric boxes, and two commands apply a mode only when it differs from the
 * current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class ScheduleTabViewModelBase : ViewModel, IScheduleTabViewModel
    {
        /// <summary>
        /// When true, the PropertyChanged handler skips all validation, and the validators choose
        /// the "empty" resource messages instead of the mandatory-field one.
        /// </summary>
        private bool _raisedByClickEvent = false;
        /// <summary>
        /// Set for the length of one PropertyChanged handler pass, so that property changes made
        /// inside that pass do not start a nested validation pass.
        /// </summary>
        private bool _inPropertyChangeHandler = false;
        /// <summary>
        /// Backing fields for the four validation messages. The restart pair starts as empty
        /// strings, while the install pair starts as null until it is first assigned.
        /// </summary>
        private string _deferRestartIntervalValidationMessage = string.Empty;
        private string _deferRestartCountValidationMessage = string.Empty;
        private string _deferredIntervalMsg;
        private string _deferredCountMsg;

        public ScheduleTabViewModelBase()
        {
            // The handler stays attached for the object's lifetime, so every change raised on this
            // instance is routed through the deferral validation below.
            PropertyChanged += ScheduleTabViewModelBase_PropertyChanged;
        }

        public override void OnNewSession()
        {
            base.OnNewSession();
            // Calling both validators with no arguments selects no field to check, so this only
            // clears all four messages and can never report a failure.
            ValidateInstallationDeferral();
            ValidateDeferRestartOption();
        }

        #region --------------- Properties ----------------
        /// <summary>
        /// Builds 96 entries, one every 15 minutes from midnight, formatted with the current
        /// culture's short time pattern, so the text differs between machines. A new list is made
        /// on each read.
        /// </summary>
        public List<string> TimeOptions
        {
            get
            {
                List<string> times = new List<string>();
                for (int h = 0; h < 24; h++)
                {
                    for (int m = 0; m < 60; m += 15)
                    {
                        // Today only supplies a date to format; ToShortTimeString drops the date
                        // part.
                        times.Add(DateTime.Today.Add(new TimeSpan(h, m, 0)).ToShortTimeString());
                    }
                }
                return times;
            }
        }

        public List<DayOfWeek> DayOfWeekOptions
        {
            get
            {
                return EnumToList<DayOfWeek>();
            }
        }

        /// <summary>
        /// Day numbers are offered as the strings "1" to "31", matching the string type of
        /// DayOfMonth. No month-length check happens here.
        /// </summary>
        public List<string> DayOfMonthOptions
        {
            get
            {
                List<string> daysOfMonth = new List<string>();
                for (int d = 1; d <= 31; d++)
                {
                    daysOfMonth.Add(d.ToString());
                }
                return daysOfMonth;
            }
        }

        public List<ScheduleModeOption> ScheduleModeOptions
        {
            get
            {
                return EnumToList<ScheduleModeOption>();
            }
        }

        public List<WeekOfMonthOption> WeekOfMonthOptions
        {
            get
            {
                return EnumToList<WeekOfMonthOption>();
            }
        }

        public DateTime Time 
        { 
            get
            {
                return Settings.Schedule.Time;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.Time = value;
                }, "Time");
            }
        }

        public DayOfWeek DayOfWeek 
        { 
            get
            {
                return Settings.Schedule.DayOfWeek;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.DayOfWeek = value;
                }, "DayOfWeek");
            }
        }

        public string DayOfMonth 
        { 
            get
            {
                return Settings.Schedule.DayOfMonth;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.DayOfMonth = value;
                }, "DayOfMonth");
            }
        }

        public MonthlyScheduleModes MonthlyScheduleMode
        {
            get
            {
                return Settings.Schedule.MonthlyScheduleMode;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.MonthlyScheduleMode = value;
                }, "MonthlyScheduleMode");
            }
        }

        public ScheduleModeOption ScheduleMode 
        { 
            get
            {
                return Settings.Schedule.ScheduleMode;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.ScheduleMode = value;
                }, "ScheduleMode");

                // The getter is read back after storing, so the reset runs only when the stored
                // mode really is Automatic. It then turns off either deferral whose interval or
                // count fails validation.
                if (ScheduleMode == ScheduleModeOption.Automatic)
                {
                    ResetDeferInsallAndRestart();
                }
            }
        }

        public WeekOfMonthOption WeekOfMonth 
        { 
            get
            {
                return Settings.Schedule.WeekOfMonth;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.WeekOfMonth = value;
                }, "WeekOfMonth");
            }
        }

        /// <summary>
        /// Every enabled flag in this group returns the same Common.IsControlEnabled() result, so
        /// they all switch together.
        /// </summary>
        public bool IsScheduleModeEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool IsAutomationModeEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public bool TimeIsEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public bool DayOfWeekIsEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool DayOfMonthIsEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool MonthlyScheduleModeEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool WeekDayOfMonthEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool IsDeferredIntervalEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        public bool IsDeferredCountEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public bool MaxRetryAttemptsEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public bool DelayDaysEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        public string DeferInstallCount 
        { 
            get
            {
                return Settings.Schedule.DeferralInstallCount;
            }
            set
            {
               // The property name strings passed with the deferral setters are the same strings
               // the PropertyChanged handler compares against, so renaming one requires changing
               // both.
               UpdateViewSetting(() =>
               {
                   Settings.Schedule.DeferralInstallCount = value;
               }, "DeferInstallCount");
            }
            
        }

        public string DeferInstallInterval
        {
            get
            {
                return Settings.Schedule.DeferralInstallInterval;
            }

            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.DeferralInstallInterval = value;
                }, "DeferInstallInterval");
            }
        }

        public List<DeferUpdateOption> DeferUpdateOptions
        {
            get
            {
                // The list is fixed here rather than built with EnumToList, so the drop-down
                // offers exactly these four values in this order.
                return new List<DeferUpdateOption>()
                {
                    DeferUpdateOption.Never,//Never
                    DeferUpdateOption.OneHour,//OneHour
                    DeferUpdateOption.FourHours,//Four Hours
                    DeferUpdateOption.EightHours//Eight Hours
                };
            }
        }

        public DeferUpdateOption DeferUpdate
        {
            get
            {
                return Settings.Schedule.DeferUpdate;
            }
            set
            {
               UpdateViewSetting(() =>
               {
                   Settings.Schedule.DeferUpdate = value;
               }, "DeferUpdate");
            }
        }

        public AutomationModes AutomationMode
        {
            get
            {
                return Settings.Schedule.AutomationMode;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.AutomationMode = value;
                }, "AutomationMode");
            }
        }

        public bool DisableNotification
        {
            get
            {
                return Settings.Schedule.DisableNotification;
            }
            set
            {
               UpdateViewSetting(() =>
               {
                   Settings.Schedule.DisableNotification = value;
               }, "DisableNotification");

                // Turning notifications off also turns installation deferral off when it is on.
                // Turning them back on leaves deferral unchanged.
                if (value)
                {
                    if (InstallationDeferral)
                    {
                       UpdateViewSetting(() =>
                       {
                           InstallationDeferral = !value;
                       }, "DisableNotification");
                   }
                }
            }
        }

        public bool IsForceRebootEnable
        {
            get
            {
                return Settings.Schedule.EnableForceRestart;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.EnableForceRestart = value;
                }, "IsForceRebootEnable");
            }
        }

        public bool InstallationDeferral
        {
            get
            {
                return Settings.Schedule.InstallationDeferral;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.InstallationDeferral = value;
                }, "InstallationDeferral");
            }
        }

        public bool SystemRestartDeferral
        {
            get
            {
                return Settings.Schedule.SystemRestartDeferral;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.SystemRestartDeferral = value;
                }, "SystemRestartDeferral");
            }
        }

        public string DeferRestartInterval
        {
            get
            {
                return Settings.Schedule.DeferRestartInterval;
            }

            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.DeferRestartInterval = value;
                }, "DeferRestartInterval");
            }
        }

        public string DeferRestartCount
        {
            get
            {
                return Settings.Schedule.DeferRestartCount;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.DeferRestartCount = value;
                }, "DeferRestartCount");
            }
        }
        /// <summary>
        /// Plain field access with no change notification, so setting this flag does not itself go
        /// through the PropertyChanged handler.
        /// </summary>
        public bool RaisedByClickEvent { get => _raisedByClickEvent; set => _raisedByClickEvent = value; }
        /// <summary>
        /// Only this class can set the restart messages, whereas the install-deferral messages
        /// below have public setters.
        /// </summary>
        public string DeferRestartIntervalValidationMessage { get => _deferRestartIntervalValidationMessage; private set => SetProperty(ref _deferRestartIntervalValidationMessage, value); }
        public string DeferRestartCountValidationMessage { get => _deferRestartCountValidationMessage; private set => SetProperty(ref _deferRestartCountValidationMessage, value); }
        
        public string DeferredIntervalValidationMsg
        {
            get => _deferredIntervalMsg;
            set => SetProperty(ref _deferredIntervalMsg, value);
        }

        public string DeferredCountValidationMsg
        {
            get => _deferredCountMsg;
            set => SetProperty(ref _deferredCountMsg, value);
        }
        #endregion

        #region ---------------- Commands ---------------
        public System.Windows.Input.ICommand AutomationModeCommand
        {
            get
            {
                // Created on first read and cached in _automationModeCommand, so every binding
                // shares one instance.
                if (_automationModeCommand == null)
                {
                    _automationModeCommand = new DelegateCommand<AutomationModes>(DoAutomationModeUpdate);
                }
                return _automationModeCommand;

            }
        }

        public DelegateCommand<KeyEventArgs> KeyDownCommand
        {
            get
            {
                {
                    if (_keyDownCommand == null)
                    {
                        _keyDownCommand = new DelegateCommand<KeyEventArgs>(RestrictSpace);
                    }
                    return _keyDownCommand;

                }
            }

        }

        private void DoAutomationModeUpdate(AutomationModes mode)
        {
            // Assigning only on a real change avoids a redundant setter call when the command
            // carries the mode already stored.
            if (mode != this.AutomationMode)
            {
                this.AutomationMode = mode;
            }
        }

        private void RestrictSpace(KeyEventArgs e)
        {
            // Marking Space as handled stops the key press at this point, so a space never reaches
            // the bound control.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private DelegateCommand<AutomationModes> _automationModeCommand;
        private DelegateCommand<KeyEventArgs> _keyDownCommand;
        private DelegateCommand<MonthlyScheduleModes> _monthlyScheduleModeCommand;

        public ICommand MonthlyScheduleModeCommand
        {
            get
            {
                if (_monthlyScheduleModeCommand == null)
                {
                    _monthlyScheduleModeCommand = new DelegateCommand<MonthlyScheduleModes>(DoMonthlyScheduleModeUpdate);
                }
                return _monthlyScheduleModeCommand;

            }
        }

        public int MaxRetryAttempts 
        {
            get
            {
                return Settings.General.MaxRetryAttempts;
            }
            set
            {
                UpdateViewSetting(() =>
                {
                    Settings.General.MaxRetryAttempts = value;
                }, "MaxRetryAttempts");
            }
        }

        public List<int> MaxRetryOptions 
        { 
            get
            {
                // These choices limit retries to 1, 2 or 3; the MaxRetryAttempts setter does not
                // check the range itself.
                return new List<int>()
                {
                    1, 2, 3
                };
            }
        }

        public string DelayDays
        {
            get
            {
                return Settings.General.ExcludeUpdatesFromLastNDays;
            }

            set
            {
                UpdateViewSetting(() =>
                {
                    // Empty or whitespace input is stored as "0", so clearing the box means zero
                    // excluded days rather than an empty setting.
                    Settings.General.ExcludeUpdatesFromLastNDays = string.IsNullOrWhiteSpace(value) ? "0" : value;
                }, "DelayDays");
            }
        }

        private void DoMonthlyScheduleModeUpdate(MonthlyScheduleModes mode)
        {
            if (mode != this.MonthlyScheduleMode)
            {
                this.MonthlyScheduleMode = mode;
            }
        }
        #endregion
        #region ------------ Helper Methods --------------
        /// <summary>
        /// For a non-enum T the result is an empty list rather than an exception. Enum values come
        /// back in the order Enum.GetValues returns them, which is ascending by underlying value.
        /// </summary>
        private List<T> EnumToList<T>()
        {
            if (!typeof(T).IsEnum)
            {
                return new List<T>();
            }

            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        #endregion --------------- helper methods ------------

        private void ScheduleTabViewModelBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Validation below assigns message properties; this guard keeps any change raised
            // during that work from running validation again.
            if (_inPropertyChangeHandler)
            {
                return;
            }

            _inPropertyChangeHandler = true;

            string propertyName = e.PropertyName;

            // A null or empty name, meaning the whole object changed, falls to the else branch.
            // That branch validates all four fields unless RaisedByClickEvent is set.
            if (!String.IsNullOrEmpty(propertyName))
            {
                if (!RaisedByClickEvent)
                {
                    if (propertyName.Equals("DeferInstallInterval") || propertyName.Equals("DeferInstallCount"))
                    {
                        // Only the named field is checked. For example, a change named
                        // "DeferInstallCount" calls ValidateInstallationDeferral(false, true),
                        // which leaves the interval message as it was.
                        ValidateInstallationDeferral(propertyName.Equals("DeferInstallInterval"), propertyName.Equals("DeferInstallCount"));
                    }
                    else if (propertyName.Equals("DeferRestartInterval") || propertyName.Equals("DeferRestartCount"))
                    {
                        ValidateDeferRestartOption(propertyName.Equals("DeferRestartInterval"), propertyName.Equals("DeferRestartCount"));
                    }
                    else if (propertyName.Equals("DeferredIntervalValidationMsg") || propertyName.Equals("DeferredCountValidationMsg")
                        || propertyName.Equals("DeferRestartIntervalValidationMessage") || propertyName.Equals("DeferRestartCountValidationMessage"))
                    {
                        // The message-property branch and the final else branch do the same thing:
                        // they validate all four fields in both groups.
                        ValidateInstallationDeferral(true, true);
                        ValidateDeferRestartOption(true, true);
                    }
                    else
                    {
                        ValidateInstallationDeferral(true, true);
                        ValidateDeferRestartOption(true, true);
                    }
                }
            }
            else
            {
                if (!RaisedByClickEvent)
                {
                    ValidateInstallationDeferral(true, true);
                    ValidateDeferRestartOption(true, true);
                }
            }

            // Cleared at the end of the pass so the next change raised outside it is handled
            // again.
            _inPropertyChangeHandler = false;
        }

        /// <summary>
        /// Each flag selects one field to check, and a field that is not selected keeps its current
        /// message. Returns false when any selected field is empty or out of range. With
        /// InstallationDeferral off, or with neither flag set, both messages are cleared and the
        /// result is true.
        /// </summary>
        public bool ValidateInstallationDeferral(bool isDeferInstallInterval = false, bool isDeferInstallCount = false)
        {
            bool isDeferInstallationValid = true;
            if (InstallationDeferral)
            {
                if (isDeferInstallInterval)
                {
                    if (string.IsNullOrWhiteSpace(DeferInstallInterval))
                    {
                        // The handler only calls this with RaisedByClickEvent false. The
                        // empty-interval resource therefore appears only from a direct call made
                        // while the flag is set.
                        DeferredIntervalValidationMsg = RaisedByClickEvent
                            ? App.LoadResource<string>("localEmptyDeferralInterval")
                            : App.LoadResource<string>("localMandatoryFieldDesc");
                        isDeferInstallationValid = false;
                    }
                    else if (!IsValidInterval(DeferInstallInterval))
                    {
                        // For example, "0", "100" and "abc" all reach this branch and get the
                        // invalid-interval message, while "45" passes.
                        DeferredIntervalValidationMsg = App.LoadResource<string>("localDeferralIntervalInvalidMessage");
                        isDeferInstallationValid = false;
                    }
                    else
                    {
                        DeferredIntervalValidationMsg = string.Empty;
                    }
                }

                if (isDeferInstallCount)
                {
                    if (string.IsNullOrWhiteSpace(DeferInstallCount))
                    {
                        DeferredCountValidationMsg = RaisedByClickEvent
                            ? App.LoadResource<string>("localEmptyDeferralCount")
                            : App.LoadResource<string>("localMandatoryFieldDesc");
                        isDeferInstallationValid = false;
                    }
                    else if (!IsValidCount(DeferInstallCount))
                    {
                        DeferredCountValidationMsg = App.LoadResource<string>("localDeferralCountInvalidMessage");
                        isDeferInstallationValid = false;
                    }
                    else
                    {
                        DeferredCountValidationMsg = string.Empty;
                    }
                }
                if (!isDeferInstallInterval && !isDeferInstallCount)
                {
                    ResetDeferInsallValidationMessage();
                }
            }
            else
            {
                ResetDeferInsallValidationMessage();
            }

            return isDeferInstallationValid;
        }

        /// <summary>
        /// Mirrors ValidateInstallationDeferral for the restart fields. It is gated by
        /// SystemRestartDeferral and uses the same resources and the same ranges.
        /// </summary>
        public bool ValidateDeferRestartOption(bool isDeferRestartInterval = false, bool isDeferRestartCount = false)
        {
            bool isDeferRestartValid = true;
            if (SystemRestartDeferral)
            {
                if (isDeferRestartInterval)
                {
                    if (string.IsNullOrWhiteSpace(DeferRestartInterval))
                    {
                        DeferRestartIntervalValidationMessage = RaisedByClickEvent
                            ? App.LoadResource<string>("localEmptyDeferralInterval")
                            : App.LoadResource<string>("localMandatoryFieldDesc");

                        isDeferRestartValid = false;
                    }
                    else if (!IsValidInterval(DeferRestartInterval))
                    {
                        DeferRestartIntervalValidationMessage = App.LoadResource<string>("localDeferralIntervalInvalidMessage");
                        isDeferRestartValid = false;
                    }
                    else
                    {
                        DeferRestartIntervalValidationMessage = string.Empty;
                    }
                }

                if (isDeferRestartCount)
                {
                    if (string.IsNullOrWhiteSpace(DeferRestartCount))
                    {
                        DeferRestartCountValidationMessage = RaisedByClickEvent
                            ? App.LoadResource<string>("localEmptyDeferralCount")
                            : App.LoadResource<string>("localMandatoryFieldDesc");

                        isDeferRestartValid = false;
                    }
                    else if (!IsValidCount(DeferRestartCount))
                    {
                        DeferRestartCountValidationMessage = App.LoadResource<string>("localDeferralCountInvalidMessage");
                        isDeferRestartValid = false;
                    }
                    else
                    {
                        DeferRestartCountValidationMessage = string.Empty;
                    }
                }
                if (!isDeferRestartInterval && !isDeferRestartCount)
                {
                    ResetDeferRestartValidationMessage();
                }
            }
            else
            {
                ResetDeferRestartValidationMessage();
            }

            return isDeferRestartValid;
        }

        /// <summary>
        /// Accepts whole numbers from 1 to 99. int.TryParse also accepts surrounding whitespace and
        /// a sign, so " 7" passes, and "-3" parses but fails the range.
        /// </summary>
        private bool IsValidInterval(string str)
        {
            int value;
            bool isValid = int.TryParse(str, out value);
            return isValid && value >= 1 && value <= 99;
        }

        /// <summary>
        /// Uses the same parse as IsValidInterval with a range of 1 to 9. For example, "9" passes
        /// and "10" fails.
        /// </summary>
        private bool IsValidCount(string str)
        {
            int value;
            bool isValid = int.TryParse(str, out value);
            return isValid && value >= 1 && value <= 9;
        }

        private void ResetDeferInsallValidationMessage()
        {
            DeferredIntervalValidationMsg = DeferredCountValidationMsg = string.Empty;
        }
        private void ResetDeferRestartValidationMessage()
        {
            DeferRestartCountValidationMessage = DeferRestartIntervalValidationMessage = string.Empty;
        }
        /// <summary>
        /// Turns each deferral option off when its interval or count is empty or out of range. When
        /// both values pass, the option stays on and its messages are cleared. For example, an
        /// install interval of "12" with a count of "0" fails IsValidCount, so InstallationDeferral
        /// becomes false.
        /// </summary>
        private void ResetDeferInsallAndRestart()
        {
            if (string.IsNullOrWhiteSpace(DeferInstallInterval)
                || string.IsNullOrWhiteSpace(DeferInstallCount)
                || !IsValidInterval(DeferInstallInterval)
                || !IsValidCount(DeferInstallCount))
            {
                InstallationDeferral = false;
            }
            else
            {
                ResetDeferInsallValidationMessage();
            }

            if (string.IsNullOrWhiteSpace(DeferRestartInterval)
                || string.IsNullOrWhiteSpace(DeferRestartCount)
                || !IsValidInterval(DeferRestartInterval)
                || !IsValidCount(DeferRestartCount))
            {
                SystemRestartDeferral = false;
            }
            else
            {
                ResetDeferRestartValidationMessage();
            }
        }

        /// <summary>
        /// Event handler with a routed-event signature. It clears messages for deferral options
        /// that are off and, unless AutomationMode is Notify, also switches off any deferral whose
        /// values fail validation.
        /// </summary>
        public void Unchecked(object sender, RoutedEventArgs e)
        {
            if (!InstallationDeferral)
            {
                ResetDeferInsallValidationMessage();
            }
           
            if (!SystemRestartDeferral)
            {
                ResetDeferRestartValidationMessage();
            }

            if (AutomationMode != AutomationModes.Notify)
            {
                ResetDeferInsallAndRestart();
            }
        }
        public void IsAllowedInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Accepts 1–9, 01–09 and 10–99. The candidate text is the current text with the
                // typed text inserted at the caret; any selected characters are not removed from
                // it.
                Regex regPositiveInt = new Regex("^(0?[1-9]|[1-9][0-9])$");
                var newText = (sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text);
                // Typing a zero at the very start is refused; for example, "0" typed before "5"
                // would give "05".
                if (newText.StartsWith("0") && (sender as TextBox).SelectionStart == 0)
                {
                    e.Handled = true;
                }
                else if (newText.Length >= 2 && (sender as TextBox).SelectionStart == 0)
                {
                    // When typing at the start of text that already has a character, only the
                    // typed text is tested. For example, "7" typed before "5" is allowed because
                    // "7" matches.
                    e.Handled = !regPositiveInt.IsMatch(e.Text);

                }
                else
                {
                    // Anywhere else the whole resulting text must match. For example, "5" followed
                    // by "3" gives "53", which is allowed, and "53" followed by "1" gives "531",
                    // which is refused.
                    e.Handled = !regPositiveInt.IsMatch((sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text));
                }
            }
            catch (Exception)
            {
                // A sender that is not a TextBox makes the as-cast yield null, and the access then
                // throws; this catch blocks the input in that case.
                e.Handled = true;
            }
        }
        public void IsAllowedInputForDelayDays(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Accepts 0–45. Unlike IsAllowedInput, this handler accounts for a selection of up
                // to two characters being replaced by the typed text.
                Regex regDays = new Regex(@"^(0|[1-9]|[1-3][0-9]|4[0-5])$");
              
                var newText = (sender as TextBox).Text.Insert((sender as TextBox).SelectionStart, e.Text);
                var selLen = (sender as TextBox).SelectionLength;
                var selStart = (sender as TextBox).SelectionStart;
                if (selLen == 0)
                {
                    // With no selection the whole new text must match. For example, "4" followed
                    // by "6" gives "46", which is refused.
                    e.Handled = !regDays.IsMatch(newText);
                }
                else
                    if (selLen == 1)
                {
                    // With the first character selected, newText is the typed text followed by the
                    // old text.
                    if (selStart == 0)
                    {
                        if (newText.Length == 2)
                        {
                            // The old text had one character, so the typed text replaces it and is
                            // tested on its own.
                            e.Handled = !regDays.IsMatch(e.Text);
                        }
                        if (newText.Length == 3)
                        {
                            // Pairing the typed character with the old second character gives the
                            // replaced value. For example, "25" with "2" selected and "4" typed
                            // gives "425", and "45" is tested.
                            string subString = "" + newText[0] + newText[2];

                            e.Handled = !regDays.IsMatch(subString);
                        }
                    }
                    if (selStart == 1)
                    {
                        // Pairs the old first character with the typed one. For example, "25" with
                        // "5" selected and "7" typed tests "27".
                        string subString = "" + newText[0] + newText[1];
                        e.Handled = !regDays.IsMatch(subString);
                    }
                }
                else
                    if (selLen == 2)
                {
                    // The typed text replaces both selected characters and is tested on its own.
                    // Selections longer than two characters leave Handled as it was.
                    e.Handled = !regDays.IsMatch(e.Text);
                }


            }
            catch (Exception)
            {
                // Index errors from unexpected text lengths, or a sender that is not a TextBox,
                // end here and block the input.
                e.Handled = true;
            }
        }

    }
}
