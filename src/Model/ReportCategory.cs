/*
 * Category extended with a report score, a grade and a flag for whether it counts in calculations.
 */
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.Model
{
    public class ReportCategory: Category
    {
        public int Score { get; set; }

        public Grade Grade { get; set; }

        public bool IncludeInCalc { get; set; }

        public ReportCategory() { }
    }
}
