/*
 * Collects the figures a report needs from an IResultsStore. The constructor only stores the
 * store, the AD type and the custom flag. Initialize then copies totals, failed and compromised
 * indicators, and the indicators grouped by category into the public properties. IsCustom chooses
 * between the store's overall totals and its custom totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Helpers;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.Model
{
    public class ReportData : IReportData
    {
        #region [ Exposed Properties ]

        public IndicatorsADType ADType { get; set; }

        public IResultsStore ResultsStore { get; set; }

        public bool IsCustom {get; set; }

        #endregion
        
        #region [ Constructors ]

        public ReportData(IndicatorsADType indicatorsType, IResultsStore resultsStore, bool isCustom)
        {
            ADType = indicatorsType;
            ResultsStore = resultsStore;
            IsCustom = isCustom;
        }

        #endregion 

        public virtual int TotalScore { get; set; }
        public virtual Grade TotalGrade { get; set; }
        public virtual string ForestName { get; set; }
        public virtual List<string> SelectedDomains { get; set; }
        public virtual string TenantApplicationId { get; set; }
        public virtual string TenantName { get; set; }
        public Dictionary<ResCategory, List<ResIndicator>> ReportCategories { get; set; }
        public virtual int TotalSelectedCount { get; set; } 
        public virtual int PassedIndicatorsCount { get; set; }
        public virtual int IOEsCount { get; set; }
        public virtual TimeSpan DurationTime { get; set; }
        public virtual string Username { get; set; }
        public virtual List<ResIndicator> CompromisedIndicators { get; set; }
        public virtual int IOCsCount { get; set; }
        public virtual int NotRelevantCount { get; set; }
        public virtual List<ResIndicator> IOEsIndicators { get; set; }

        /// <summary>
        /// Must be called after construction and before the properties are read, and ResultsStore
        /// must not be null. ForestName, SelectedDomains, TenantApplicationId, TenantName and
        /// Username are not set here and keep whatever callers assign.
        /// </summary>
        public void Initialize()
        {
            var reportGenHelper = new ReportGenerationHelper();
            var reportResult = ResultsStore.GetTotalResult();
            var customReportResult = ResultsStore.GetCustomTotalResult();

            var allCatDic = ResultsStore.GetResultCategories(false, false, false).ToDictionary(x => x.ID, x => x);
            var customCatDic = ResultsStore.GetResultCategories(false, true, false).ToDictionary(x => x.ID, x => x);
            var selectedIndicators = ResultsStore.GetResultIndicators(false, false, false).Where(i => i.Selected).ToList();
            var builtInIndicators = ResultsStore.GetResultIndicators(false, false, true);
            var customIndicators = ResultsStore.GetResultIndicators(false, true, false);

            // Both lists are filtered by the same IsCustom flag and passed a null first argument.
            IOEsIndicators = ResultsStore.GetFailedIndicators(null, IsCustom);
            CompromisedIndicators = ResultsStore.GetCompromisedIndicators(null, IsCustom);
            // A custom report has no score or grade, so it gets 0 and Grade.None, while its counts
            // come from the custom total result.
            TotalScore = !IsCustom ? reportResult.TotalScore : 0;
            TotalGrade = !IsCustom ? reportResult.TotalGrade : Grade.None;
            TotalSelectedCount = !IsCustom ? reportResult.TotalSelectedCount : customReportResult.TotalSelectedCount;
            // The duration comes from the overall result in both modes.
            DurationTime = reportResult.TestExecutionTime;
            IOCsCount = !IsCustom ? reportResult.IOCsCount : customReportResult.IOCsCount;
            PassedIndicatorsCount = !IsCustom ? reportResult.PassedCount : customReportResult.PassedCount;
            IOEsCount = !IsCustom ? reportResult.IOEsCount : customReportResult.IOEsCount;
            NotRelevantCount = !IsCustom ? reportResult.NotRelevant : customReportResult.NotRelevant;
            
            // Both branches group by the full category dictionary. Only the indicator set passed
            // to CreateCategoryIndicatorsDictionary differs: built-in indicators or custom ones.
            ReportCategories = !IsCustom ? reportGenHelper.CreateCategoryIndicatorsDictionary(allCatDic, builtInIndicators) :
                reportGenHelper.CreateCategoryIndicatorsDictionary(allCatDic, customIndicators);
        }
    }
}
