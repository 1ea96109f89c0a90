/*
 * Read-write data a report is built from: the forest and selected domains, tenant details, the
 * results store, total grade and score, counts of selected, passed, IOE, IOC and not-relevant
 * indicators, run duration, user name and the compromised indicators.
 */
using SecurityAssessmentTool.ResultsStore;
using System;
using System.Collections.Generic;

namespace SecurityAssessmentTool.Model
{
    public interface IReportData
    {
        string ForestName { get; set; }

        IResultsStore ResultsStore { get; set; }

        List<string> SelectedDomains { get; set; }
        string TenantApplicationId { get; set; }
        string TenantName { get; set; }

        ResultsStore.Common.Grade TotalGrade { get; set; }

        Int32 TotalScore { get; set; }

        Int32 TotalSelectedCount { get; set; }

        Int32 PassedIndicatorsCount { get; set; }

        Int32 IOEsCount { get; set; }

        TimeSpan DurationTime { get; set; }
        string Username { get; set; }

        List<ResIndicator> CompromisedIndicators { get; set; }

        Int32 IOCsCount { get; set; }
        Int32 NotRelevantCount { get;set; }
    }
}
