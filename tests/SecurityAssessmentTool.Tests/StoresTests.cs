/*
 * Tests the indicator store and the results store on one small fixed configuration of two
 * categories and five indicators. StoreFactory splits the configuration into stores by target
 * type, selection changes are written back into the shared configuration, and ResultsStore wraps a
 * store to track each indicator's execution state, totals, compromised and failed lists, category
 * scores and grades. The helpers give each indicator a GUID that encodes its number, so asserts
 * compare plain number lists, and Run moves an indicator through InProgress to a final state with
 * a result attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec.PSSecurityIndicatorResult;
using Xunit;
using static SecurityAssessmentTool.Common.IndicatorsADType;

namespace SecurityAssessmentTool.Tests
{
    public class StoresTests
    {
        // Category 1 (weight 3): 1 AD critical (weight 2), 2 AD warning. Category 2: 3 AAD, 4 AAD custom, 5 hybrid.
        private static IndicatorsConfiguration Config()
        {
            // Every indicator starts selected and carries one framework tag of the form
            // "vuln<n>_x", which the search test matches on.
            return new IndicatorsConfiguration
            {
                Categories = { new Category { ID = 1, Name = "Accounts", Weight = 3 }, new Category { ID = 2, Name = "Tenant", Weight = 1 } },
                Indicators =
                {
                    Ind(1, 1, Severity.Critical, 2, false, AD), Ind(2, 1, Severity.Warning, 1, false, AD),
                    Ind(3, 2, Severity.Critical, 1, false, AAD), Ind(4, 2, Severity.Informational, 1, true, AAD),
                    Ind(5, 2, Severity.Warning, 1, false, AD, AAD)
                }
            };
        }

        /// <summary>
        /// Builds a selected indicator numbered n; an indicator that lists both AD and AAD as
        /// targets lands only in the hybrid store, as the per-type test shows.
        /// </summary>
        private static Indicator Ind(int n, int category, Severity severity, int weight, bool custom, params IndicatorsADType[] targets)
        {
            return new Indicator
            {
                UUID = G(n), Name = "Indicator " + n, CategoryID = category, Severity = severity, Weight = weight, CustomIndicator = custom,
                Targets = targets.ToList(), Selected = true,
                SecurityFrameworks = new List<SecurityFramework> { new SecurityFramework { Name = "ANSSI", Tags = new List<string> { "vuln" + n + "_x" } } }
            };
        }

        /// <summary>
        /// Only the GUID's first int field is set, to n, with all other fields zero, so G(3) and
        /// G(5) differ only in that field.
        /// </summary>
        private static Guid G(int n) => new Guid(n, 0, 0, new byte[8]);

        /// <summary>
        /// Guid.ToByteArray writes that first field little-endian, so byte 0 is n's low byte: G(3)
        /// starts 03 00 00 00 and maps back to 3; this holds only for n below 256.
        /// </summary>
        private static int[] Ids(IEnumerable<Indicator> indicators) => indicators.Select(i => (int)i.UUID.ToByteArray()[0]).ToArray();

        /// <summary>
        /// Initialize is handed the store of the given type before the results store is returned
        /// for any query.
        /// </summary>
        internal static ResultsStore.ResultsStore Results(IndicatorsConfiguration config, IndicatorsADType type = All)
        {
            ResultsStore.ResultsStore results = new ResultsStore.ResultsStore();
            results.Initialize(new StoreFactory(config).GetStore(type));
            return results;
        }

        /// <summary>
        /// InProgress is set before the result is attached and the final state after it, so
        /// listeners see a start and an end transition and the result is already in place when the
        /// final state is reported.
        /// </summary>
        private static void Run(ResIndicator indicator, ExecutionState state, ScriptStatus status = ScriptStatus.Unknown, params PSObject[] objects)
        {
            indicator.State = ExecutionState.InProgress;
            indicator.ExecutionResult = new SecurityIndicatorResult { Status = status, ResultObjects = objects };
            indicator.State = state;
        }

        /// <summary>
        /// Indicator 5 targets both AD and AAD yet appears in neither the AD nor the AAD store,
        /// only in Hybrid and All.
        /// </summary>
        [Theory]
        [InlineData(AD, new[] { 1, 2 })]
        [InlineData(AAD, new[] { 3, 4 })]
        [InlineData(Hybrid, new[] { 5 })]
        [InlineData(All, new[] { 1, 2, 3, 4, 5 })]
        public void StoreForEachTypeHoldsItsIndicators(IndicatorsADType type, int[] expected)
        {
            Assert.Equal(expected, Ids(new StoreFactory(Config()).GetStore(type).GetIndicators()));
        }

        [Fact]
        public void SelectionReachesTheConfigurationAndClonesStayApart()
        {
            // The cast to Store reaches Clone, UpdateSelection and IndicatorsConfig.
            Store store = (Store)new StoreFactory(Config()).GetStore(AD);
            ((Store)store.Clone()).GetIndicators().ForEach(i => i.Selected = false);
            // Deselecting every indicator in the clone leaves the original's indicators selected,
            // so a clone holds its own indicator objects.
            Assert.All(store.GetIndicators(), i => Assert.True(i.Selected));

            store.UpdateSelection(new List<Guid> { G(2) });
            // Reading back through a new factory on store.IndicatorsConfig shows UpdateSelection
            // wrote into the configuration: across all types only indicator 2 stays selected,
            // including AAD indicators outside this AD store.
            Assert.Equal(new[] { 2 }, Ids(new StoreFactory(store.IndicatorsConfig).GetStore(All).GetIndicators().Where(i => i.Selected)));
            // The AD store holds only category 1, and with a selected indicator in it, it is the
            // one category returned.
            Assert.Equal(new[] { 1 }, store.GetCategories(true).Select(c => c.ID));

            store.UpdateFilteredSelection(new List<Tuple<Guid, bool?>> { Tuple.Create(G(1), (bool?)true), Tuple.Create(G(2), (bool?)null) });
            // After the filtered update indicator 1 is selected and indicator 2, paired with null,
            // no longer is.
            Assert.Equal(new[] { 1 }, Ids(store.GetIndicators().Where(i => i.Selected)));
        }

        /// <summary>
        /// Search ignores case and looks at framework tags, category names and severities: "VULN3_"
        /// hits indicator 3's tag, "accounts" the name of category 1 and so both its indicators,
        /// "critical" the severity of indicators 1 and 3; the found categories are those of the
        /// found indicators.
        /// </summary>
        [Theory]
        [InlineData("VULN3_", new[] { 3 }, new[] { 2 })]
        [InlineData("accounts", new[] { 1, 2 }, new[] { 1 })]
        [InlineData("critical", new[] { 1, 3 }, new[] { 1, 2 })]
        public void SearchFindsIndicatorsAndTheirCategories(string text, int[] indicators, int[] categories)
        {
            new StoreFactory(Config()).GetStore(All).SearchTextInCategoriesAndIndicators(text, out List<Indicator> found, out List<Category> foundCategories);
            Assert.Equal(indicators, Ids(found));
            Assert.Equal(categories, foundCategories.Select(c => c.ID));
        }

        /// <summary>
        /// With indicator 2 deselected, selected drops it, selected plus custom keeps only custom
        /// indicator 4 and its category 2, and builtIn drops indicator 4 alone.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, new[] { 1, 2, 3, 4, 5 }, new[] { 1, 2 })]
        [InlineData(true, false, false, new[] { 1, 3, 4, 5 }, new[] { 1, 2 })]
        [InlineData(true, true, false, new[] { 4 }, new[] { 2 })]
        [InlineData(false, false, true, new[] { 1, 2, 3, 5 }, new[] { 1, 2 })]
        public void ResultFiltersSelectCustomAndBuiltIn(bool selected, bool custom, bool builtIn, int[] indicators, int[] categories)
        {
            IndicatorsConfiguration config = Config();
            // Indicators[1] is indicator 2, in category 1.
            config.Indicators[1].Selected = false;
            ResultsStore.ResultsStore results = Results(config);
            Assert.Equal(indicators, Ids(results.GetResultIndicators(selected, custom, builtIn)));
            Assert.Equal(categories, results.GetResultCategories(selected, custom, builtIn).Select(c => c.ID));
        }

        [Fact]
        public void TotalsCountEachOutcomeByKind()
        {
            ResultsStore.ResultsStore results = Results(Config());
            // The unfiltered list comes in order 1 to 5, so indicators[n-1] is indicator n.
            List<ResIndicator> indicators = results.GetResultIndicators(false);
            PSObject inWindow = new PSObject();
            // A result object whose InAttackWindow is true makes indicator 2's failure count as
            // both an IOE and an IOC, and makes it the one compromised indicator.
            inWindow.Properties.Add(new PSNoteProperty("InAttackWindow", true));
            Run(indicators[0], ExecutionState.Completed, ScriptStatus.Pass);
            Run(indicators[1], ExecutionState.Completed, ScriptStatus.Failed, inWindow);
            Run(indicators[2], ExecutionState.Failed);
            Run(indicators[3], ExecutionState.Completed, ScriptStatus.NotRelevant);
            // Indicator 5 is aborted directly, with no result attached.
            indicators[4].State = ExecutionState.Aborted;
            // Scores and grades are read only after StartAssessment has been given a
            // RiskAssessment.
            results.StartAssessment(new RiskAssessment());

            ReportResult total = results.GetTotalResult();
            // The totals leave out custom indicator 4: four indicators counted, one each passed,
            // IOE, IOC, failed to run and aborted, and no not-relevant one, since the only
            // not-relevant result is custom.
            Assert.Equal(new[] { 4, 4, 0, 4, 4, 1, 1, 1, 1, 1, 0 }, new[] { total.TotalCount, total.TotalSelectedCount, total.UnselectedCount,
                total.TotalEvaluatedCount, total.CompletedCount, total.PassedCount, total.IOEsCount, total.IOCsCount, total.FailedToRunCount,
                total.AbortedCount, total.NotRelevant });
            ReportResult custom = results.GetCustomTotalResult();
            // Indicator 4's not-relevant result shows up only in the custom totals.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { custom.TotalCount, custom.NotRelevant, custom.IOEsCount });
            Assert.Equal(new[] { 2 }, Ids(results.GetCompromisedIndicators(null, false)));
            Assert.Equal(new[] { 2 }, Ids(results.GetFailedIndicators(Severity.Warning, false)));
            // With the second argument true the failed list is empty, while false with Warning
            // returns indicator 2.
            Assert.Empty(results.GetFailedIndicators(null, true));

            // Category 2 counts nothing (a failure to run, an abort and a custom indicator), so the total is category 1's.
            ResCategory tenant = results.GetResultCategories(false)[1];
            Assert.Equal((0, Grade.None, false), (tenant.Score, tenant.Grade, tenant.IncludeInCalculation));
            // Category 1 weighs indicator 1 (passed, weight 2) against indicator 2 (failed, weight
            // 1): 2 of 3 gives 66 and grade D.
            Assert.Equal((66, Grade.D), (total.TotalScore, total.TotalGrade));
        }

        /// <summary>
        /// Indicator 1 weighs 2 and indicator 2 weighs 1: both passed gives 3/3 = 100 (A), only the
        /// first 2/3 = 66 (D), only the second 1/3 = 33 (F), the fractions cut down rather than
        /// rounded.
        /// </summary>
        [Theory]
        [InlineData(ScriptStatus.Pass, ScriptStatus.Pass, 100, Grade.A)]
        [InlineData(ScriptStatus.Pass, ScriptStatus.Failed, 66, Grade.D)]
        [InlineData(ScriptStatus.Failed, ScriptStatus.Pass, 33, Grade.F)]
        public void ScoreWeighsPassedIndicators(ScriptStatus first, ScriptStatus second, int score, Grade grade)
        {
            ResultsStore.ResultsStore results = Results(Config(), AD);
            Run(results.GetResultIndicators(false)[0], ExecutionState.Completed, first);
            Run(results.GetResultIndicators(false)[1], ExecutionState.Completed, second);
            results.StartAssessment(new RiskAssessment());
            ResCategory accounts = results.GetResultCategories(true).Single();
            Assert.Equal((score, grade, true), (accounts.Score, accounts.Grade, accounts.IncludeInCalculation));
            // The AD store has one category, so the total equals that category's score and grade.
            Assert.Equal((score, grade), (results.GetTotalResult().TotalScore, results.GetTotalResult().TotalGrade));
        }

        [Fact]
        public void StateChangesAreReportedAndCompletionOnce()
        {
            IndicatorsConfiguration config = Config();
            // Only indicators 1 and 2 are selected, so completion waits on exactly those two.
            new StoreFactory(config).GetStore(All).UpdateSelection(new List<Guid> { G(1), G(2) });
            ResultsStore.ResultsStore results = Results(config);
            var changes = new List<(ExecutionState, bool, int)>();
            int completions = 0;
            // Each event carries the new state, whether it is a final one, and the running count
            // of completed indicators.
            results.IndicatorStateChanged += (s, e) => changes.Add((e.State, e.IsCompletedState, e.TotalCompletedCount));
            results.ExecutionCompleted += (s, e) => completions++;
            List<ResIndicator> indicators = results.GetResultIndicators(true);

            Run(indicators[0], ExecutionState.Completed, ScriptStatus.Pass);
            // Setting the same state again raises no event, as the three expected changes show.
            indicators[0].State = ExecutionState.Completed;
            Assert.Equal(0, completions);
            // After one of the two selected indicators completes, category 1 reports 2 selected
            // and 1 completed, and ExecutionCompleted has not fired.
            Assert.Equal((2, 1), (results.GetResultCategories(true)[0].TotalSelectedCount, results.GetResultCategories(true)[0].CompletedCount));
            // Aborted counts as a completed state, so once both selected indicators are done
            // ExecutionCompleted fires exactly once.
            indicators[1].State = ExecutionState.Aborted;
            Assert.Equal(new[] { (ExecutionState.InProgress, false, 0), (ExecutionState.Completed, true, 1), (ExecutionState.Aborted, true, 2) }, changes);
            Assert.Equal(1, completions);
        }

        [Fact]
        public void HybridResultsMergeIntoAnotherStore()
        {
            IndicatorsConfiguration config = Config();
            ResultsStore.ResultsStore aad = Results(config, AAD);
            // Adding the hybrid results folds indicator 5 into the AAD store's list and into
            // category 2, which then counts three selected indicators.
            aad.AddResultStore(Results(config, Hybrid));
            Assert.Equal(new[] { 3, 4, 5 }, Ids(aad.GetResultIndicators(true)));
            Assert.Equal(3, aad.GetResultCategories(true).Single().TotalSelectedCount);
        }
    }
}
