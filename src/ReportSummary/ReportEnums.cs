namespace SecurityAssessmentTool.ReportSummary
{
    public enum ReturnCode
    {
        Success,
        Error
    }

    public enum ReportAction
    {
        HtmlCreation,
        ExcelCreation,
        CsvCreation
    }

    /// <summary>
    /// The counters of the assessment summary sheet.
    /// </summary>
    public enum CountersType
    {
        Total,
        Evaluated,
        IOE,
        Passed,
        FailedToRun,
        Aborted,
        Unselected
    }
}
