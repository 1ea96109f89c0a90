/*
 * Contract for preparing report model data from result indicators: counting results per indicator
 * Guid, picking out failed-to-run, IOC and severity-filtered indicators, and building ANSSI
 * appendix models from the indicators configuration and general appendix models from a report
 * directory, settings and edition.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;

namespace SecurityAssessmentTool.ReportSummary
{
    public interface IReportModelGenerationHelper
    {
        Dictionary<Guid, Int32> GetNumOfResultsPerIndicator(List<ResIndicator> indicators);

        List<ResIndicator> FindFailedToRunIndicators(List<ResIndicator> indicators);

        /// <summary>
        /// Takes several severities at once; the overload below takes a single one.
        /// </summary>
        List<ResIndicator> FindIndicatorsBySeverity(List<ResIndicator> indicators, Severity[] severities);

        List<ResIndicator> FindIndicatorsBySeverity(List<ResIndicator> indicators, Severity severity);

        List<ResIndicator> GetIOCIndicators(List<ResIndicator> indicators);

        List<ANSSIModel> InitANSSIAppendix(IndicatorsConfiguration config, List<ResIndicator> indicators);

        /// <summary>
        /// Accepts any IEnumerable of evaluated indicators, where the other methods take a List.
        /// </summary>
        List<AppendixModel> InitAppendcies(string reportDirectory, IEnumerable<ResIndicator> evaluatedIndicators, Settings settings, Edition edition);
    }
}
