/*
 * Plain data for one report appendix: its position, owning indicator UUID, title, CSV file and
 * saved-location message.
 */
using System;

namespace SecurityAssessmentTool.ReportSummary
{
    public class AppendixModel
    {
        public int Index { get; set; }
        public Guid IndicatorUUID { get; set; }
        public string Title { get; set; }
        public CsvFile File { get; set; }
        public string SavedLocationMsg { get; set; }
    }
}
