/*
 * Declares a store of indicator results that is filtered by selection and by custom or built-in
 * origin. It gives totals and failed or compromised lists, starts an assessment, and raises
 * per-indicator state events and a completion event.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ResultsStore
{
    public interface IResultsStore
    {
        event EventHandler<IndicatorStateChangedEventArgs> IndicatorStateChanged;

        event EventHandler ExecutionCompleted;

        /// <summary>
        /// customOnly and builtInOnly narrow the list to custom or to built-in indicators.
        /// </summary>
        List<ResIndicator> GetResultIndicators(bool selectedOnly, bool customOnly = false, bool builtInOnly = false);

        List<ResCategory> GetResultCategories(bool selectedOnly, bool customOnly = false, bool builtInOnly = false);

        ReportResult GetTotalResult();

        ReportResult GetCustomTotalResult();

        List<ResIndicator> GetFailedIndicators(Severity? severity, bool isCustom);

        List<ResIndicator> GetCompromisedIndicators(Severity? severity, bool isCustom);

        void StartAssessment(RiskAssessment assessment);

        void AddResultStore(IResultsStore store);
    }
}
