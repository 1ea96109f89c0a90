/*
 * Plain data for a rendered score: its numeric value, grade, display size and an empty-state flag.
 */
using SecurityAssessmentTool.Controls;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ReportSummary
{
    public class ScoreModel
    {
        public int Score { get; set; }
        public Grade Grade { get; set; }
        public SummaryScoreSize SummaryScoreSize { get; set; }
        public bool Empty { get; set; }
    }
}
