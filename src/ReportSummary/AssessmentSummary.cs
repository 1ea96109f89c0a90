/*
 * Builds a one-row spreadsheet summary of an assessment run from a ReportModel. The constructor
 * fills two parallel lists: a header row of column titles and a value row, adding one cell to each
 * at every step. AD forest and domain details and AAD tenant details come from the first report
 * entry of each directory type. Run metadata comes from the first entry's results store, and the
 * indicator counts are summed over every entry by CalculateTotalCounters. All work happens in the
 * constructor, so Data and Name are ready as soon as the object exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.ResultsStore;

namespace SecurityAssessmentTool.ReportSummary
{
    public class AssessmentSummary : IReportWorksheet
    {
        /// <summary>
        /// Every header.Add is followed by a matching row.Add, so header[i] always labels row[i]; a
        /// new column must add to both lists or every later column shifts by one.
        /// </summary>
        public AssessmentSummary(ReportModel model)
        {
            Name = "Assessment summary";

            List<Cell> header = new List<Cell>();
            List<Cell> row = new List<Cell>();

            // Counters are totalled over every report entry, AD and AAD alike, before any cells
            // are written.
            var counters = CalculateTotalCounters(model.ReportDataList);

            // These Where queries are deferred, so each Any, Select or FirstOrDefault below runs
            // the filter over ReportDataList again.
            var adReportData = model.ReportDataList.Where(x => x.ADType == IndicatorsADType.AD);
            var aadReportData = model.ReportDataList.Where(x => x.ADType == IndicatorsADType.AAD);

            header.Add(new Cell { Value = "ForestName" });
            // Without an AD entry the AD columns still appear but hold empty strings, so the
            // column layout stays fixed.
            row.Add(new Cell { Value = adReportData.Any() ? adReportData.Select(x => x.ForestName).FirstOrDefault() : string.Empty });

            // Domains
            header.Add(new Cell { Value = "Number of domains" });
            row.Add(new Cell { Value = adReportData.Any() ? adReportData.Select(x => x.SelectedDomains.Count).FirstOrDefault().ToString() : string.Empty });
            if (adReportData.Any())
            {
                // One column per selected domain of the first AD entry, so two domains give
                // "Domain name #1" and "Domain name #2" after "Number of domains".
                for (int i = 0; i < adReportData.Select(x => x.SelectedDomains.Count).FirstOrDefault(); i++)
                {
                    header.Add(new Cell { Value = $"Domain name #{i + 1}" });
                    row.Add(new Cell { Value = adReportData.FirstOrDefault().SelectedDomains[i] });
                }
            }
            
            header.Add(new Cell { Value = "AAD Tenant Name" });
            row.Add(new Cell { Value = aadReportData.Any() ? aadReportData.Select(x => x.TenantName).FirstOrDefault() : string.Empty });
            header.Add(new Cell { Value = "AAD Application ID" });
            row.Add(new Cell { Value = aadReportData.Any() ? aadReportData.Select(x => x.TenantApplicationId).FirstOrDefault() : string.Empty });
            
            header.Add(new Cell { Value = "Generated on" });
            // Run time and duration come from the first report entry's total result, whatever its
            // directory type.
            row.Add(new Cell { Value = $"{model.ReportDataList.FirstOrDefault().ResultsStore.GetTotalResult().GeneratedOn:g}" });
            header.Add(new Cell { Value = "Duration" });
            // The colons are escaped so the custom format treats them as literal separators.
            row.Add(new Cell { Value = $"{model.ReportDataList.FirstOrDefault().ResultsStore.GetTotalResult().TestExecutionTime:hh\\:mm\\:ss}" });
            header.Add(new Cell { Value = "Requested by" });
            // This is totally legit - we're running from the same user context as the person who runs the tool
            row.Add(new Cell { Value = $"{Environment.UserDomainName}\\{Environment.UserName}" });
            
            // The three attack-window columns exist only when the edition enables them, so the
            // column count depends on the edition.
            if (model.Edition.ShowAttackWindow)
            {
                header.Add(new Cell { Value = "Attack window Start" });
                row.Add(new Cell { Value = $"{model.AttackWindowStartDateTime:g}" });
                header.Add(new Cell { Value = "Attack window End" });
                row.Add(new Cell { Value = $"{model.AttackWindowEndDateTime:g}" });
                header.Add(new Cell { Value = "Attack window Duration (Days)" });
                // The difference of the two nullable times is read through .Value; "0.#" keeps at
                // most one decimal, so 3 days prints "3" and 2.5 days prints "2.5".
                row.Add(new Cell { Value = $"{(model.AttackWindowEndDateTime - model.AttackWindowStartDateTime).Value.TotalDays:0.#}" });
            }
            
            header.Add(new Cell { Value = "AD Score" });
            row.Add(new Cell { Value = adReportData.Select(x => x.TotalScore).FirstOrDefault().ToString() });
            // The Azure AD score column is added only when some AAD entry has more than one report
            // category.
            if (aadReportData.Any(x => x.ReportCategories.Count() > 1))
            {
                header.Add(new Cell { Value = "Azure AD Score" });
                row.Add(new Cell { Value = aadReportData.Select(x => x.TotalScore).FirstOrDefault().ToString() });
            }

            // Each lookup below needs a key that CalculateTotalCounters adds; a missing key would
            // throw KeyNotFoundException.
            header.Add(new Cell { Value = "Total number of indicators" });
            row.Add(new Cell { Value = counters[CountersType.Total].ToString() });
            header.Add(new Cell { Value = "Evaluated" });
            row.Add(new Cell { Value = counters[CountersType.Evaluated].ToString() });
            header.Add(new Cell { Value = "IOEs found" });
            row.Add(new Cell { Value = counters[CountersType.IOE].ToString() });
            header.Add(new Cell { Value = "Passed" });
            row.Add(new Cell { Value = counters[CountersType.Passed].ToString() });
            header.Add(new Cell { Value = "Failed to run" });
            row.Add(new Cell { Value = counters[CountersType.FailedToRun].ToString() });
            header.Add(new Cell { Value = "Canceled" });
            row.Add(new Cell { Value = counters[CountersType.Aborted].ToString() });
            header.Add(new Cell { Value = "Not selected" });
            row.Add(new Cell { Value = counters[CountersType.Unselected].ToString() });

            // One score column per category key, in the collection's enumeration order, placed
            // after the fixed counter columns.
            foreach (var totalReportCategory in model.TotalReportCategories)
            {
                ResCategory category = totalReportCategory.Key;
                header.Add(new Cell { Value = category.Name + " category score"});
                row.Add(new Cell { Value = category.Score.ToString()});
            }

            // The sheet always has exactly two rows: the header row and the single value row.
            Data = new List<List<Cell>> { header, row };
        }

        public List<List<Cell>> Data { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Sums each count from every entry's total result, then stores the sums under seven
        /// CountersType keys; an empty list gives zero for all seven.
        /// </summary>
        private Dictionary<CountersType, int> CalculateTotalCounters(List<ReportData> reportDataList)
        {
            Dictionary<CountersType, int> counters = new Dictionary<CountersType, int>();
            int total = 0;
            int evaluated = 0;
            int unselected = 0;
            int aborted = 0;
            int failedToRun = 0;
            int passed = 0;
            int ioe = 0;
            foreach (var reportData in reportDataList)
            {
                var reportResult = reportData.ResultsStore.GetTotalResult();
                total += reportResult.TotalCount;
                evaluated += reportResult.TotalEvaluatedCount;
                unselected += reportResult.UnselectedCount;
                aborted += reportResult.AbortedCount;
                failedToRun += reportResult.FailedToRunCount;
                passed += reportResult.PassedCount;
                ioe += reportResult.IOEsCount;
            }

            counters.Add(CountersType.Total, total);
            counters.Add(CountersType.Evaluated, evaluated);
            counters.Add(CountersType.IOE, ioe);
            counters.Add(CountersType.Passed, passed);
            counters.Add(CountersType.FailedToRun, failedToRun);
            counters.Add(CountersType.Aborted, aborted);
            counters.Add(CountersType.Unselected, unselected);

            return counters;
        }
    }
}
