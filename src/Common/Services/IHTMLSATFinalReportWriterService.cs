/*
 * Declares the contract for writing the final HTML report and saving it as PDF. WriteReport takes
 * the report data, configuration, edition, version and category map. The report file path, its
 * directory and the ReportModel are exposed as read-only properties.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ReportSummary;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.ResultsStore;
using Solbetec;
using SecurityAssessmentTool.IndicatorsStore;

namespace SecurityAssessmentTool.Common.Services {
    public interface IHTMLSATFinalReportWriterService {
        string ReportHtmlFilePath { get; }
        string ReportHtmlDirectory { get; }
        ReportModel Model { get; }
        /// <summary>
        /// Both attack window bounds are nullable, so either end may be left unset. The outcome
        /// comes back as a ReturnCode.
        /// </summary>
        ReturnCode WriteReport(List<ReportData> reportDataList, string reportFolder, IndicatorsConfiguration generalConfig, Settings settings, Edition edition, DateTime? attackWindowStartDateTime, DateTime? attackWindowEndDateTime, string packageVersion, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories);
        /// <summary>
        /// errorMsg is an out parameter in both overloads, so every implementation must assign it
        /// before returning. The second overload also takes an already parsed template string.
        /// </summary>
        ReturnCode SaveAsPdf(string filePath, out string errorMsg);
        ReturnCode SaveAsPdf(string filePath, string parsedTemplate, out string errorMsg);
        void PreInit();
    }
}
