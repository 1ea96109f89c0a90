/*
 * Carries the counts, score, grade and timings that the results store works out for one kind of
 * indicators.
 */
using System;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ResultsStore
{
    /// <summary>
    /// The totals of one kind of indicators (built-in or custom) of a results store.
    /// </summary>
    public class ReportResult
    {
        public int TotalCount { get; set; }
        public int TotalSelectedCount { get; set; }
        public int UnselectedCount { get; set; }
        /// <summary>
        /// Equals TotalSelectedCount, as an indicator counts as evaluated when it is selected.
        /// </summary>
        public int TotalEvaluatedCount { get; set; }
        public int CompletedCount { get; set; }
        public int PassedCount { get; set; }
        public int IOEsCount { get; set; }
        /// <summary>
        /// A subset of IOEsCount: the IOEs with a result object flagged in the attack window.
        /// </summary>
        public int IOCsCount { get; set; }
        public int FailedToRunCount { get; set; }
        public int AbortedCount { get; set; }
        public int NotRelevant { get; set; }
        /// <summary>
        /// Set only for the built-in totals; the custom totals leave it at zero.
        /// </summary>
        public int TotalScore { get; set; }
        public Grade TotalGrade { get; set; }
        public DateTime GeneratedOn { get; set; }
        public TimeSpan TestExecutionTime { get; set; }
    }
}
