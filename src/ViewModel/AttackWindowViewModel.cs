/*
 * Backs the page where the user picks the UTC date range, the attack window, that the report
 * focuses on. Initialize reads the maximum and default day counts from AttackWindowService, sets
 * the allowed range, and sets a default range that ends now. The view then edits StartDate and
 * EndDate directly or through a day interval. Validity is worked out from StartDate, EndDate,
 * MinDate and MaxDate on every read, and it drives the red brushes, the error texts and CanNext.
 * The calendar popups switch the thread culture to en-US while open and restore the culture
 * captured in Initialize when they close.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.DateNavigator;
using Newtonsoft.Json;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Controls;
using MessageBoxCommon = SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.Resources;
using Solbetec;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public class AttackWindowViewModel : PageViewModel, INavigationSupportNext, INavigationSupportPrevious
    {
        /// <summary>
        /// Records which control last changed the start: IntervalPicker for the interval field,
        /// DatePicker for the edit or calendar controls. StartDateOK rebuilds the dates only for
        /// IntervalPicker.
        /// </summary>
        private StartDatePickerEnum startDateSelection;

        public string TimeRangeSelectionString { get; } = "Select a date range to define the “AD attack window”";
        public virtual string AttackWindowDescriptionString { get; } = "The “AD attack window” focuses the report on a specific date range to pinpoint which changes should be investigated as" +
                                                  "\nindicators of compromise. Timestamps collected will be converted to UTC. Please define the AD Attack Window for UTC time.";

        public virtual string StartDateString { get; } = "Start Date";
        public virtual string EndDateString { get; } = "End Date";
        public virtual string ForAdfrUsersString { get; } = "For ADFR users";
        public virtual string DateIntervalSelectionString { get; } = "Select date interval";
        public virtual string DaysString { get; } = "days";
        public virtual string CurrentDateAndTimeString { get; } = "Current date & time";
        public virtual string EndDateBeforeStartDateErorMessage { get; } = ErrorMessages.EndDateBeforeStartDate;
        public virtual string ValueOutOfRangeErrorMessage { get; } = ErrorMessages.ValueOutOfRange;

        /// <summary>
        /// Protected so that instances come from Create, which builds the DevExpress POCO subclass
        /// that raises change notifications for the virtual properties.
        /// </summary>
        protected AttackWindowViewModel() : base(PageType.AttackWindow)
        {
        }

        public virtual string IntervalOutOfRangeErrorString { get; set; }

        public virtual CultureInfo CurrentCulture { get; set; }
        public virtual DateTime MinDate { get; set; }
        public virtual DateTime MaxDate { get; set; }
        public virtual DateTime StartDate { get; set; }
        public virtual DateTime EndDate { get; set; }
        public virtual int DaysInInterval { get; set; }
        public virtual int NumberOfDaysSelected { get; set; }
        public virtual int MaxNumberOfDaysAllowed { get; set; }
        public virtual int DefaultNumberOfDays { get; set; }

        public virtual Brush StartDateBrush { get; set; }
        public virtual Brush EndDateBrush { get; set; }

        /// <summary>
        /// Start is invalid when it is after End or earlier than MinDate. End's rule below shares
        /// the ordering check, so an inverted range marks both pickers.
        /// </summary>
        public virtual bool IsStartDateNotValid => StartDate > EndDate || StartDate < MinDate;

        public virtual bool IsEndDateNotValid => StartDate > EndDate || EndDate > MaxDate;

        public virtual bool StartDateDisplayErrorMesage { get; set; }
        public virtual bool EndDateDisplayErrorMesage { get; set; }

        public virtual string StartDateErrorMessage { get; set; }
        public virtual string EndDateErrorMessage { get; set; }

        public virtual bool TimePickerEnabled { get; set; }

        public static AttackWindowViewModel Create()
        {
            return ViewModelSource.Create(() => new AttackWindowViewModel());
        }

        public  void Information()
        {
            // The markup uses <br/> and <b>, and DefaultNumberOfDays and MaxNumberOfDaysAllowed
            // are read at call time, so the text reflects the values loaded by Initialize.
            var tooltipMessage = "By default, the “attack window” is set to " + $"{DefaultNumberOfDays} days <br/>" +
                                    "prior to the current date and time. That is, AD " +
                                    $"changes made {DefaultNumberOfDays} days ago up to and including " +
                                    "today will be considered Indicators of Compromise (IOCs) and should be investigated.<br/>" +
                                    "Click the calendar control in the <b>Start date</b> and/or <br/>" +
                                    "<b>End date</b> control to select a different date range for <br/>the attack window.<br/>" +
                                    "Or you can use the <b>Select date interval</b> field to enter " +
                                    "the number of days prior to today’s date that are to be included in the attack window. " +
                                    $"The maximum number of days allowed is {MaxNumberOfDaysAllowed}.";

            MessageBoxService.ShowDialog(tooltipMessage, "FOR ADFR USERS", MessageBoxCommon.MessageBoxType.Information);
        }

        public Brush GetStartDateBrushColor()
        {
            return IsStartDateNotValid ? Brushes.Red : null;
        }

        public Brush GetEndDateBrushColor()
        {
            return IsEndDateNotValid ? Brushes.Red : null;
        }

        public string GetStartDateErrorMessage()
        {
            if (!IsStartDateNotValid)
            {
                return null;
            }

            // The ordering error takes precedence. With Start after End, both pickers show the
            // end-before-start text; only otherwise does the out-of-range text appear.
            return StartDate > EndDate ? EndDateBeforeStartDateErorMessage : ValueOutOfRangeErrorMessage;
        }

        public string GetEndDateErrorMessage()
        {
            if (!IsEndDateNotValid)
            {
                return null;
            }

            return StartDate > EndDate ? EndDateBeforeStartDateErorMessage : ValueOutOfRangeErrorMessage;
        }

        public int TotalDaysSelected()
        {
            var timeDiff = EndDate.Subtract(StartDate);
            var daysDiff = timeDiff.Days;
            // Leftover hours or minutes count as an extra day, but seconds do not. Example: 3 days
            // 5 hours gives 4, while exactly 3 days, or 3 days and 30 seconds, gives 3.
            return timeDiff.Hours > 0 || timeDiff.Minutes > 0 ? daysDiff + 1 : daysDiff;
        }

        public void StartDateOK()
        {
            // The range is rebuilt only when the interval field was the last start edit. End
            // becomes now and Start becomes now minus DaysInInterval, so 30 gives a 30-day window
            // ending now. MaxDate is a day ahead while the dates are reassigned and is then reset
            // to the current UTC time.
            if (startDateSelection == StartDatePickerEnum.IntervalPicker)
            {
                var dateNow = DateTime.UtcNow;
                MaxDate = dateNow.AddDays(1);
                MinDate = dateNow.AddDays(-1 * (MaxNumberOfDaysAllowed));
                EndDate = dateNow;
                StartDate = dateNow.AddDays(-1 * (DaysInInterval));
                MaxDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Moves End to the current UTC time and refreshes MinDate. A Start that now falls before
        /// MinDate is clamped up to it.
        /// </summary>
        public void EndDateCurrentDateAndTime()
        {
            var dateNow = DateTime.UtcNow;
            MaxDate = dateNow.AddDays(1);
            EndDate = dateNow;
            MinDate = dateNow.AddDays(-1 * (MaxNumberOfDaysAllowed));
            if (StartDate < MinDate)
            {
                StartDate = MinDate;
            }
            MaxDate = DateTime.UtcNow;
        }

        public void Back()
        {
            GoToPrevPage();
        }

        public bool CanBack()
        {
            return true;
        }

        public bool CanNext()
        {
            // Next is allowed only when neither date is invalid, so an inverted or out-of-range
            // window disables the footer's Next button.
            return IsStartDateNotValid || IsEndDateNotValid ? false : true;
        }

        public void Next()
        {
            Logger.TraceInfo(string.Format("Start date of attack window: {0}", StartDate));
            // Both dates are stored in AttackWindowService before GoToNextPage runs.
            AttackWindowService.UpdateStartDate(StartDate);
            Logger.TraceInfo(string.Format("End date of attack window: {0}", EndDate));
            AttackWindowService.UpdateEndDate(EndDate);
            GoToNextPage();
        }

        /// <summary>
        /// Invoked by the DevExpress POCO convention when DaysInInterval changes, marking the
        /// interval field as the source of the start date.
        /// </summary>
        public void OnDaysInIntervalChanged()
        {
            startDateSelection = StartDatePickerEnum.IntervalPicker;
        }

        public void PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // The calendar popup runs under en-US culture, and PopupClosing puts back the culture
            // saved in Initialize.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void StartDatePicker_PopupOpened(object sender, RoutedEventArgs e)
        {
            var dateEdit = sender as DateEdit;
            var dateNavigator = LayoutTreeHelper.GetVisualChildren(dateEdit.PopupRoot)
                                                                      .OfType<DateNavigator>().FirstOrDefault();
            // The handler is added when the popup opens and removed in PopupClosing, so a calendar
            // click marks the start as picked by date.
            dateNavigator.SelectedDatesChanged += DateNavigator_SelectedDatesChanged;
        }

        public void PopupClosing(object sender, ClosingPopupEventArgs e)
        {
            var dateEdit = sender as DateEdit;
            var dateNavigator = LayoutTreeHelper.GetVisualChildren(dateEdit.PopupRoot)
                                                                      .OfType<DateNavigator>().FirstOrDefault();
            dateNavigator.SelectedDatesChanged -= DateNavigator_SelectedDatesChanged;

            Thread.CurrentThread.CurrentCulture = CurrentCulture;
        }

        public void ButtonEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            startDateSelection = StartDatePickerEnum.DatePicker;
        }

        protected override void Initialize()
        {
            Logger.TraceInfo("Initialize Attack Window view");
            // All dates are anchored to one UTC timestamp. With a maximum of 90 and a default of
            // 30, MinDate is now minus 90 days, StartDate is now minus 30 days, and EndDate and
            // MaxDate are now.
            var dateNow = DateTime.UtcNow;
            MaxNumberOfDaysAllowed = AttackWindowService.GetMaxNumOfDays();
            DefaultNumberOfDays = AttackWindowService.GetDefaultNumOfDays();
            MinDate = dateNow.AddDays(-1 * (MaxNumberOfDaysAllowed));
            MaxDate = dateNow;
            EndDate = dateNow;
            StartDate = dateNow.AddDays(-1 * (DefaultNumberOfDays));
            DaysInInterval = DefaultNumberOfDays;

            CurrentCulture = Thread.CurrentThread.CurrentCulture;

            IntervalOutOfRangeErrorString = $"Max value is {MaxNumberOfDaysAllowed} days";
            // The date controls are enabled only for a positive maximum day count.
            TimePickerEnabled = MaxNumberOfDaysAllowed > 0;
        }

        void DateNavigator_SelectedDatesChanged(object sender, EventArgs e)
        {
            startDateSelection = StartDatePickerEnum.DatePicker;
        }
    }
}
