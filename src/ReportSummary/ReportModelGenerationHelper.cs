/*
 * Derives the report's data sets from executed indicators. It builds CSV appendices for indicators
 * with more results than the report may show inline, and an ANSSI appendix that groups indicators
 * by the vulnerability level in their ANSSI tags, with per-level counters and a fixed ordering. It
 * also filters indicators by outcome, by severity and by attack-window membership. ANSSI appendix
 * building runs in a fixed order: group and count through IncreaseANSSILevelCounters, then sort
 * through ANSSIAppendixSortResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec.Extensions;
using Solbetec.PSSecurityIndicatorResult;

namespace SecurityAssessmentTool.ReportSummary
{
    public class ReportModelGenerationHelper : IReportModelGenerationHelper
    {
        /// <summary>
        /// Keeps ANSSI tags that start with "vuln", the level and an underscore; for level 3,
        /// "vuln3_x" matches but "vuln31_x" does not, because the underscore must follow the
        /// digits.
        /// </summary>
        public static List<string> ANSSITags(Indicator indicator, int level)
        {
            List<string> tags = new List<string>();
            foreach (SecurityFramework framework in indicator.SecurityFrameworks)
            {
                if (framework.Name == "ANSSI")
                {
                    foreach (string tag in framework.Tags)
                    {
                        if (tag.StartsWith("vuln" + level.ToString() + "_"))
                        {
                            tags.Add(tag);
                        }
                    }
                }
            }
            return tags;
        }

        public virtual List<AppendixModel> InitAppendcies(string reportDirectory, IEnumerable<ResIndicator> evaluatedIndicators, Settings settings, Edition edition)
        {
            List<AppendixModel> appendices = new List<AppendixModel>();
            // Appendix numbering starts at 4 when the edition also produces the ANSSI appendix,
            // otherwise at 3.
            int index = edition.IsGenerateANSSIAppendix ? 4 : 3;
            // Only results longer than the configured maximum get an appendix; with a maximum of
            // 100, an indicator with 150 results qualifies. A null result or result array makes
            // the comparison false, so that indicator is skipped.
            foreach (ResIndicator indicator in evaluatedIndicators.Where(ind => ind.ExecutionResult?.ResultObjects?.Length > settings.MaxNumScriptResultsInReport))
            {
                try
                {
                    // The CSV is built before index++ runs, so a throw here leaves the numbering
                    // unchanged for the next appendix.
                    CsvFile csvFile = ResultObjectsToCsvFile(indicator.ExecutionResult);
                    AppendixModel appendix = new AppendixModel
                    {
                        Index = index++,
                        Title = indicator.Name + " result",
                        IndicatorUUID = indicator.UUID,
                        File = csvFile
                    };
                    appendix.SavedLocationMsg = "Saved to " + ReportWriterHelper.GetIndicatorResultsExcelSheetName(indicator) + " tab in " + ReportWriterHelper.GetExcelReportName();
                    appendices.Add(appendix);
                }
                catch (Exception ex)
                {
                    // A failing indicator is logged and skipped, so the other appendices are still
                    // returned.
                    Solbetec.Logger.TraceError($"Failed to create appendix model for {indicator.Name} indicator, error: {ex.ToLogFormat()}");
                }
            }
            return appendices;
        }

        public List<ANSSIModel> InitANSSIAppendix(IndicatorsConfiguration config, List<ResIndicator> indicators)
        {
            List<ANSSIModel> result = new List<ANSSIModel>();
            // The lookbehind captures only the digits right after "vuln", so "vuln2_abc" gives
            // level 2; a tag without that pattern is ignored.
            Regex regex = new Regex("(?<=vuln)\\d+");
            indicators.ForEach(i =>
            {
                SecurityFramework anssiFramework = i.SecurityFrameworks?.Find(sf => sf.Name == "ANSSI");
                if (anssiFramework == null)
                {
                    return;
                }

                anssiFramework.Tags?.ForEach(t =>
                {
                    Match match = regex.Match(t);
                    if (!match.Success)
                    {
                        return;
                    }

                    int level = int.Parse(match.Value);
                    ANSSIModel anssiLevel = result.Find(l => l.Level == level);
                    // Level groups are created the first time a level is seen, with the configured
                    // description for that level or an empty string.
                    if (anssiLevel == null)
                    {
                        ANSSILevel configLevel = config.ANSSILevels?.Find(cl => cl.Level == level);
                        anssiLevel = new ANSSIModel
                        {
                            Level = level,
                            Indicators = new List<ResIndicator>(),
                            Description = configLevel == null ? string.Empty : configLevel.Description
                        };
                        result.Add(anssiLevel);
                    }

                    // An indicator with several tags for the same level is added and counted only
                    // once for that level, but it appears under each different level it is tagged
                    // with.
                    if (anssiLevel.Indicators.Find(addedIndicator => addedIndicator.UUID.Equals(i.UUID)) != null)
                    {
                        return;
                    }

                    anssiLevel.Indicators.Add(i);
                    IncreaseANSSILevelCounters(anssiLevel, i);
                });
            });
            return ANSSIAppendixSortResults(result);
        }

        public List<ResIndicator> GetIOCIndicators(List<ResIndicator> indicators)
        {
            // An indicator counts as an IOC only when it completed, its script reported Failed,
            // and at least one result object is flagged as in the attack window.
            return indicators.Where(i =>
                i.State == ExecutionState.Completed &&
                i.ExecutionResult?.Status == ScriptStatus.Failed &&
                IsInAttackWindow(i.ExecutionResult)).ToList();
        }

        public List<ResIndicator> FindIndicatorsBySeverity(List<ResIndicator> indicators, Severity severity)
        {
            return FindIndicatorsBySeverity(indicators, new[] { severity });
        }

        public List<ResIndicator> FindIndicatorsBySeverity(List<ResIndicator> indicators, params Severity[] severities)
        {
            // Matches failed indicators whose severity is in the given set, highest severity first
            // and then by name.
            return indicators
                .Where(i => severities.Contains(i.Severity) && i.ExecutionResult?.Status == ScriptStatus.Failed)
                .OrderByDescending(i => i.Severity)
                .ThenBy(x => x.Name)
                .ToList() ?? new List<ResIndicator>();
        }

        public List<ResIndicator> FindFailedToRunIndicators(List<ResIndicator> indicators)
        {
            // Failed to run covers three cases: completed with an Error status, execution state
            // Failed, or completed with no result at all.
            return indicators
                .Where(i => (i.State == ExecutionState.Completed && i.ExecutionResult?.Status == ScriptStatus.Error) ||
                            i.State == ExecutionState.Failed ||
                            (i.State == ExecutionState.Completed && i.ExecutionResult == null))
                .OrderByDescending(i => i.Severity)
                .ThenBy(x => x.Name)
                .ToList();
        }

        public Dictionary<Guid, int> GetNumOfResultsPerIndicator(List<ResIndicator> indicators)
        {
            Dictionary<Guid, int> numOfResults = new Dictionary<Guid, int>();
            foreach (ResIndicator indicator in indicators)
            {
                // Indicators with no results are left out, so a missing key means zero;
                // Dictionary.Add throws if two indicators share a UUID.
                int count = indicator.ExecutionResult?.ResultObjects?.Length ?? 0;
                if (count > 0)
                {
                    numOfResults.Add(indicator.UUID, count);
                }
            }
            return numOfResults;
        }

        protected virtual CsvFile ResultObjectsToCsvFile(SecurityIndicatorResult securityIndicatorResult)
        {
            return new CsvFile(CreateCsvContent(securityIndicatorResult.ResultObjects));
        }

        /// <summary>
        /// Every indicator raises TotalCount. An unselected indicator raises only NotSelectedCount.
        /// A selected one can raise EvaluatedCount and also one outcome counter.
        /// </summary>
        private void IncreaseANSSILevelCounters(ANSSIModel anssi, ResIndicator indicator)
        {
            anssi.TotalCount++;
            if (!indicator.Selected)
            {
                anssi.NotSelectedCount++;
                return;
            }

            if (indicator.IsEvaluated)
            {
                anssi.EvaluatedCount++;
            }
            if (indicator.IsPassed)
            {
                anssi.PassedCount++;
            }
            if (indicator.IsFailed)
            {
                anssi.IOECount++;
            }
            if (indicator.IsFailedToRun)
            {
                anssi.FailedToRunCount++;
            }
            if (indicator.IsAborted)
            {
                anssi.AbortedCount++;
            }
        }

        /// <summary>
        /// Rank for ordering within a level: IOE, then passed, failed to run and aborted; anything
        /// else gets -1 and sorts first.
        /// </summary>
        private int ANSSIResultOrderIndex(ResIndicator indicator)
        {
            if (indicator.IsFailed)
            {
                return 0;
            }
            if (indicator.IsPassed)
            {
                return 1;
            }
            if (indicator.IsFailedToRun)
            {
                return 2;
            }
            if (indicator.IsAborted)
            {
                return 3;
            }
            return -1;
        }

        private List<ANSSIModel> ANSSIAppendixSortResults(List<ANSSIModel> result)
        {
            result.ForEach(level =>
            {
                // OrderBy is stable, so indicators of equal rank keep the order in which they were
                // added.
                level.Indicators = level.Indicators.OrderBy(x => ANSSIResultOrderIndex(x)).ToList();
            });
            // Levels are returned in ascending numeric order.
            return result.OrderBy(x => x.Level).ToList();
        }

        /// <summary>
        /// The first list is the header taken from the first object's property names, so the array
        /// must not be empty; each later list is one object's values, with null written as an empty
        /// string.
        /// </summary>
        private List<List<string>> CreateCsvContent(PSObject[] resultObjects)
        {
            List<List<string>> content = new List<List<string>>();
            List<string> header = new List<string>();
            foreach (PSPropertyInfo property in resultObjects[0].Properties)
            {
                header.Add(property.Name);
            }
            content.Add(header);

            foreach (PSObject resultObject in resultObjects)
            {
                List<string> row = new List<string>();
                foreach (PSPropertyInfo property in resultObject.Properties)
                {
                    if (property.Value != null)
                    {
                        row.Add(property.Value.ToString());
                    }
                    else
                    {
                        row.Add(string.Empty);
                    }
                }
                content.Add(row);
            }
            return content;
        }

        private bool IsInAttackWindow(SecurityIndicatorResult indicatorResult)
        {
            if (indicatorResult == null || indicatorResult.ResultObjects == null)
            {
                return false;
            }

            // The match is on the exact string "True", which is how a boolean true converts to
            // text.
            return indicatorResult.ResultObjects.Any(obj =>
                obj.Properties.Any(prop =>
                    prop.Name == "InAttackWindow" && prop.Value != null && prop.Value.ToString() == "True"));
        }
    }
}
