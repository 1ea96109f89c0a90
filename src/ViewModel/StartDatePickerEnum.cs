namespace SecurityAssessmentTool.ViewModel
{
    /// <summary>
    /// Two ways of picking a start: a specific date or an interval.
    /// </summary>
    public enum StartDatePickerEnum
    {
        DatePicker,
        IntervalPicker
    }
}
