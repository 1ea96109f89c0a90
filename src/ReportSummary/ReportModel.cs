/*
 * Supplies the data a Razor report template renders. The constructor flattens every category's
 * indicator list into one list and keeps the Selected ones as the evaluated set. Most computed
 * properties then call ReportModelGenerationHelper on each read and return UUID lists rather than
 * indicator objects. The IOC lists depend on the edition's ShowAttackWindow flag and are null when
 * it is off. The settable properties are filled in by the caller.
 */
using Solbetec;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.ResultsStore;
using System;
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.Common.Editions;
using Severity = SecurityAssessmentTool.IndicatorsStore.Severity;

namespace SecurityAssessmentTool.ReportSummary
{
    public  class ReportModel
    {
        private ReportModelGenerationHelper modelGenerationHelper;
        private List<ResIndicator> evaluatedIndicators;
        private List<ResIndicator> indicators;
        private Settings settings;
        private Edition edition;
        private string reportDirectory = string.Empty;

        /// <summary>
        /// Indicators are flattened in dictionary enumeration order; an indicator listed under two
        /// categories appears twice. A null totalReportCategories fails in the loop, and the
        /// failure is logged and rethrown.
        /// </summary>
        public ReportModel(string reportDirectory, ReportModelGenerationHelper helper, IndicatorsConfiguration config, Settings settings, Edition edition, List<ReportData> reportDataList, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories)
        {
            try
            {
                indicators = new List<ResIndicator>();
                this.settings = settings;
                this.edition = edition;
                this.reportDirectory = reportDirectory;
                ReportDataList = reportDataList;
                TotalReportCategories = totalReportCategories;
                foreach (var item in totalReportCategories)
                {
                    indicators.AddRange(item.Value);
                }

                // Records which indicators were selected at construction time; later changes to
                // Selected or to the category lists do not alter this set.
                evaluatedIndicators = indicators.Where(i => i.Selected).ToList();
                modelGenerationHelper = helper;
                GeneralConfig = config;
            }
            catch (Exception e)
            {
                Logger.TraceError("Failed to initialize ReportModel: ", e);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload that supplies a new ReportModelGenerationHelper.
        /// </summary>
        public ReportModel(string reportDirectory,  IndicatorsConfiguration config, Settings settings, Edition edition, List<ReportData> reportDataList, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories) : this(reportDirectory, new ReportModelGenerationHelper(), config, settings, edition, reportDataList, totalReportCategories)
        {
        }

        public Dictionary<ResCategory, List<ResIndicator>> TotalReportCategories { get; set; }
        public List<ReportData> ReportDataList { get; set; }
        public IndicatorsConfiguration GeneralConfig { get; set; }

        /// <summary>
        /// Recomputed on every read and not cached, so a template that reads it several times
        /// repeats the helper work.
        /// </summary>
        public List<AppendixModel> Appendices => modelGenerationHelper.InitAppendcies(reportDirectory, evaluatedIndicators, settings, edition);
        /// <summary>
        /// Built from all indicators, not only the selected ones.
        /// </summary>
        public List<ANSSIModelForHTML> ANSSIAppendix => modelGenerationHelper.InitANSSIAppendix(GeneralConfig, indicators).Select(a => new ANSSIModelForHTML(a)).ToList();

        public List<Guid> CriticalFailedIndicators => modelGenerationHelper.FindIndicatorsBySeverity(evaluatedIndicators, Severity.Critical).Select(i => i.UUID).ToList();
        /// <summary>
        /// Informational and Warning indicators are combined into one list.
        /// </summary>
        public List<Guid> AdditionalIOEIndicators => modelGenerationHelper.FindIndicatorsBySeverity(evaluatedIndicators, Severity.Informational,  Severity.Warning).Select(i => i.UUID).ToList();
        public List<Guid> FailedToRunIndicators => modelGenerationHelper.FindFailedToRunIndicators(evaluatedIndicators).Select(i => i.UUID).ToList();
        public string EncodedPartnerLogo { get; set; }
        public string Username { get; set; }
        public Dictionary<Guid, int> ResultsCountPerIndicator => modelGenerationHelper.GetNumOfResultsPerIndicator(evaluatedIndicators);
        public string AppVersion { get; set; }
        /// <summary>
        /// Separate from the private edition field; the IOC getters use the edition passed to the
        /// constructor, not this property.
        /// </summary>
        public Edition Edition { get; set; }
        public List<Guid> CriticalIOCIndicators {
            get {
                // Throws if the constructor received a null edition.
                if (edition.ShowAttackWindow)
                {
                    List<ResIndicator> iocIndicators = modelGenerationHelper.GetIOCIndicators(evaluatedIndicators);
                    return modelGenerationHelper.FindIndicatorsBySeverity(iocIndicators, Severity.Critical).Select(i => i.UUID).ToList();
                }
                // Returns null rather than an empty list, so templates must check for null.
                return null;
            }
        }
        public List<Guid> AdditionalIOCIndicators {
            get
            {
                if (edition.ShowAttackWindow)
                {
                    List<ResIndicator> iocIndicators = modelGenerationHelper.GetIOCIndicators(evaluatedIndicators);
                    return modelGenerationHelper.FindIndicatorsBySeverity(iocIndicators, Severity.Informational, Severity.Warning).Select(i => i.UUID).ToList();
                }
                return null;
            }
        }
        public DateTime? AttackWindowStartDateTime { get; set; }
        public DateTime? AttackWindowEndDateTime { get; set; }
        public string ShortDatePattern { get; set; }
    }
}
