using System;
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec;

namespace SecurityAssessmentTool.ResultsStore
{
    /// <summary>
    /// The results of one directory type's indicators. It reports each state change of its indicators, and
    /// ExecutionCompleted once every selected indicator is in a completed state (aborted ones included).
    /// </summary>
    public class ResultsStore : IResultsStore
    {
        private readonly List<ResIndicator> indicators = new List<ResIndicator>();
        private List<ResCategory> categories;
        private int totalScore;
        private Grade totalGrade;
        private DateTime generatedOn;
        private bool executionCompleted;

        public event EventHandler<IndicatorStateChangedEventArgs> IndicatorStateChanged;
        public event EventHandler ExecutionCompleted;

        public void Initialize(IIndicatorsStore store)
        {
            categories = store.GetCategories().ConvertAll(c => new ResCategory(c));
            store.GetIndicators().ForEach(i => Add(new ResIndicator(i)));
        }

        public List<ResIndicator> GetResultIndicators(bool selectedOnly, bool customOnly = false, bool builtInOnly = false)
        {
            return indicators.FindAll(i => (i.Selected || !selectedOnly) && (i.CustomIndicator || !customOnly) && (!i.CustomIndicator || !builtInOnly));
        }

        /// <summary>
        /// Without a filter every category; with one, the categories that hold an indicator passing it.
        /// </summary>
        public List<ResCategory> GetResultCategories(bool selectedOnly, bool customOnly = false, bool builtInOnly = false)
        {
            List<ResIndicator> passing = GetResultIndicators(selectedOnly, customOnly, builtInOnly);
            return categories.FindAll(c => !(selectedOnly || customOnly || builtInOnly) || passing.Exists(i => i.CategoryID == c.ID));
        }

        public ReportResult GetTotalResult()
        {
            ReportResult result = GetResult(GetResultIndicators(false, false, true));
            result.TotalScore = totalScore;
            result.TotalGrade = totalGrade;
            return result;
        }

        public ReportResult GetCustomTotalResult()
        {
            return GetResult(GetResultIndicators(false, true));
        }

        /// <summary>
        /// The indicators of one kind that found an IOE, of the given severity or of any when it is null.
        /// </summary>
        public List<ResIndicator> GetFailedIndicators(Severity? severity, bool isCustom)
        {
            return indicators.FindAll(i => i.IsFailed && i.CustomIndicator == isCustom && (severity == null || i.Severity == severity));
        }

        public List<ResIndicator> GetCompromisedIndicators(Severity? severity, bool isCustom)
        {
            return GetFailedIndicators(severity, isCustom).FindAll(IsCompromised);
        }

        public void StartAssessment(RiskAssessment assessment)
        {
            generatedOn = DateTime.Now;
            totalScore = assessment.Assess(categories, out totalGrade);
        }

        /// <summary>
        /// Adds the other store's indicators (the Hybrid ones into the AAD store) to this store's categories.
        /// </summary>
        public void AddResultStore(IResultsStore store)
        {
            store.GetResultIndicators(false).ForEach(Add);
        }

        private void Add(ResIndicator indicator)
        {
            indicators.Add(indicator);
            categories.Find(c => c.ID == indicator.CategoryID)?.Indicators.Add(indicator);
            indicator.StateChanged += Indicator_StateChanged;
        }

        /// <summary>
        /// The duration runs from the first start to the last completion of the store's indicators.
        /// </summary>
        private ReportResult GetResult(List<ResIndicator> kind)
        {
            List<ResIndicator> run = indicators.FindAll(i => i.CompletionTime != default(DateTime));
            return new ReportResult
            {
                TotalCount = kind.Count,
                TotalSelectedCount = kind.Count(i => i.Selected),
                UnselectedCount = kind.Count(i => !i.Selected),
                TotalEvaluatedCount = kind.Count(i => i.IsEvaluated),
                CompletedCount = kind.Count(i => i.Selected && i.IsCompleted),
                PassedCount = kind.Count(i => i.IsPassed),
                IOEsCount = kind.Count(i => i.IsFailed),
                IOCsCount = kind.Count(i => i.IsFailed && IsCompromised(i)),
                FailedToRunCount = kind.Count(i => i.IsFailedToRun),
                AbortedCount = kind.Count(i => i.IsAborted),
                NotRelevant = kind.Count(i => i.IsNotRelevant),
                GeneratedOn = generatedOn,
                TestExecutionTime = run.Count > 0 ? run.Max(i => i.CompletionTime) - run.Min(i => i.StartTime) : TimeSpan.Zero
            };
        }

        /// <summary>
        /// True when a result object is flagged as found in the attack window.
        /// </summary>
        private static bool IsCompromised(ResIndicator indicator)
        {
            return indicator.ExecutionResult?.ResultObjects?.Any(o => o.Properties["InAttackWindow"]?.Value?.ToString() == "True") == true;
        }

        /// <summary>
        /// Indicators may change state on several threads at once: the counts and the one-time completion are
        /// taken under a lock, and the events raised after it.
        /// </summary>
        private void Indicator_StateChanged(object sender, EventArgs e)
        {
            ResIndicator indicator = (ResIndicator)sender;
            IndicatorStateChangedEventArgs args;
            bool completed;
            lock (indicators)
            {
                List<ResIndicator> selected = indicators.FindAll(i => i.Selected);
                args = new IndicatorStateChangedEventArgs
                {
                    Indicator = indicator,
                    State = indicator.State,
                    IsCompletedState = indicator.IsCompleted,
                    TotalCompletedCount = selected.Count(i => i.IsCompleted)
                };
                completed = !executionCompleted && selected.All(i => i.IsCompleted);
                executionCompleted |= completed;
            }

            IndicatorStateChanged?.Invoke(this, args);
            if (completed)
            {
                Logger.TraceInfo(string.Format("Execution completed: {0} indicators", args.TotalCompletedCount), typeof(ResultsStore));
                ExecutionCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
