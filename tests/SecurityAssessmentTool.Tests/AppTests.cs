/*
 * Tests the application's services, wizard navigation and indicator sessions, wired as the program
 * wires them at start. Start runs Bootstrapper.InitializeServices on fresh configuration, edition
 * and attack-window services, and AADTests reuses it. SelectionStore rebuilds the indicator store
 * for the connection's current target and installs it in the configuration. The session tests run
 * shipped indicators or inline PowerShell through PSHandlerSecurityIndicator. They check the
 * state-change events, the completion count and the stored results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Helpers.Session;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using SecurityAssessmentTool.ViewModel;
using Solbetec.PSSecurityIndicatorResult;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class AppTests
    {
        // The services as the program's start initialises them (App.OnStartup), from the shipped configuration.
        internal static (ConfigurationService, EditionService, AttackWindowService) Start()
        {
            ConfigurationService configuration = new ConfigurationService();
            EditionService edition = new EditionService();
            AttackWindowService attackWindow = new AttackWindowService();
            // The ConnectionService passed here is not returned; tests that need a connection
            // create their own.
            Bootstrapper.InitializeServices(configuration, edition, attackWindow, new ConnectionService());
            return (configuration, edition, attackWindow);
        }

        // The indicator selection page's store for the connection's target, as IndicatorsSelectionViewModel.Initialize builds it.
        private static IIndicatorsStore SelectionStore(ConfigurationService configuration, ConnectionService connection)
        {
            // The store follows the target the connection describes: the selection test traces it
            // from the AAD indicator alone, to the two AD indicators once a forest is set, to all
            // four once a tenant is added.
            IIndicatorsStore store = new StoreFactory(configuration.GetConfiguration()).GetStore(connection.GetConfiguredAdType());
            // Later GetStore calls return this store; the AD session test casts it to Store to
            // reach its indicator configuration.
            configuration.SetStore(store);
            return store;
        }

        [Fact]
        public void StartInitialisesTheServicesFromTheShippedConfiguration()
        {
            (ConfigurationService configuration, EditionService edition, AttackWindowService attackWindow) = Start();

            // These counts, flags and versions come from the shipped configuration, so editing
            // that configuration changes what this test expects.
            Assert.Equal(4, configuration.UnsignedScriptsNames.Count);
            Assert.True(configuration.IsCustomIndicatorsFeatureIncluded);
            Assert.False(configuration.IsAzureCredentialsFileAllowed);
            Assert.Equal(4, configuration.GetStore().GetIndicators().Count);
            Assert.Equal("1.0.0.0", configuration.GetPackageVersion());
            Assert.IsType<CommunityEdition>(edition.Edition);
            Assert.False(edition.Edition.ShowAttackWindow);
            Assert.Equal((30, 180), (attackWindow.GetDefaultNumOfDays(), attackWindow.GetMaxNumOfDays()));
            // Calling Initialize with null arguments on the already started configuration throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => configuration.Initialize(null, null));
            // "Enterprise" is refused and the community edition stays in place. "Post-Breach" is
            // accepted and turns the attack window on.
            Assert.Throws<Exception>(() => edition.Initialize("Enterprise"));
            Assert.IsType<CommunityEdition>(edition.Edition);
            edition.Initialize("Post-Breach");
            Assert.True(edition.Edition.ShowAttackWindow);
        }

        /// <summary>
        /// Negative values become 0, a maximum above 18250 is capped at 18250, and a maximum below
        /// the default is raised to it: a default of 200 with a maximum of 100 gives 200 and 200.
        /// </summary>
        [Theory]
        [InlineData(30, 180, 30, 180)]
        [InlineData(-5, -1, 0, 0)]
        [InlineData(30, 20000, 30, 18250)]
        [InlineData(200, 100, 200, 200)]
        public void AttackWindowSettingsAreClamped(int defaultDays, int maxDays, int expectedDefault, int expectedMax)
        {
            AttackWindowService attackWindow = new AttackWindowService();

            attackWindow.Initialize(new Settings { AttackWindowDefaultNumOfDays = defaultDays, AttackWindowMaxNumOfDays = maxDays });

            Assert.Equal((expectedDefault, expectedMax), (attackWindow.GetDefaultNumOfDays(), attackWindow.GetMaxNumOfDays()));
        }

        /// <summary>
        /// The cases show the opt-in page only with custom indicators and the attack-window page
        /// only in the Post-Breach edition. For example, Topology with both options goes on to
        /// AttackWindow and back to OptIn.
        /// </summary>
        [Theory]
        [InlineData(PageType.EULA, false, false, "Topology", null)]
        [InlineData(PageType.EULA, true, false, "OptIn", null)]
        [InlineData(PageType.Topology, false, false, "IndicatorsSelection", "EULA")]
        [InlineData(PageType.Topology, true, true, "AttackWindow", "OptIn")]
        [InlineData(PageType.Topology, true, false, "IndicatorsSelection", "OptIn")]
        [InlineData(PageType.IndicatorsSelection, false, false, "IndicatorsProgress", "Topology")]
        [InlineData(PageType.IndicatorsSelection, false, true, "IndicatorsProgress", "AttackWindow")]
        [InlineData(PageType.AssessmentReport, false, false, null, "IndicatorsProgress")]
        public void WizardStepsSkipTheOptInAndAttackWindowPagesWhenTheyDoNotApply(PageType page, bool customIndicators, bool postBreach, string next, string previous)
        {
            PageTypeNavigationUtil navigation = new PageTypeNavigationUtil();
            Edition edition = postBreach ? new PostBreachEdition() : new CommunityEdition();

            // Each case checks both directions: the next-page lookup and the previous-page lookup
            // for the same page, options and edition.
            Func<string>[] steps = { () => navigation.GetNextModuleKey(page, customIndicators, edition), () => navigation.GetPrevModuleKey(page, customIndicators, edition) };

            foreach ((Func<string> step, string expected) in steps.Zip(new[] { next, previous }))
            {
                // A null key means there is no page in that direction, as before EULA or after
                // AssessmentReport, and the lookup must throw.
                if (expected == null)
                {
                    Assert.Throws<InvalidOperationException>(() => step());
                }
                else
                {
                    Assert.Equal(expected, step());
                }
            }
        }

        [Fact]
        public void SelectionFollowsTheTargetAndItsPermissionsAreCheckedAgainstTheApplication()
        {
            (ConfigurationService configuration, _, _) = Start();
            ConnectionService connection = new ConnectionService();

            // With neither forest nor tenant set, the store offers the AAD indicator GuestUsers.
            Assert.Equal(new[] { "GuestUsers" }, SelectionStore(configuration, connection).GetIndicators().Select(i => i.ShortName));
            connection.UpdateSelectedForestName("corp.example");
            Assert.Equal(new[] { "PasswordNeverExpires", "PrivilegedAccountsChanged" }, SelectionStore(configuration, connection).GetIndicators().Select(i => i.ShortName));
            connection.UpdateTenantId("contoso");
            // Once both a forest and a tenant are set, the target becomes All and the store offers
            // every indicator.
            Assert.Equal(IndicatorsADType.All, connection.GetConfiguredAdType());
            Assert.Equal(4, SelectionStore(configuration, connection).GetIndicators().Count);

            List<string> permissions = new List<string> { "AAD.GraphAPI/User.Read.All", "AAD.GraphAPI/AuditLog.Read.All" };
            // Missing permissions come back without the "AAD.GraphAPI/" prefix and in the order
            // asked. After User.Read.All is granted, only AuditLog.Read.All remains.
            Assert.Equal(new[] { "User.Read.All", "AuditLog.Read.All" }, connection.GetMissingPermissions(permissions));
            connection.UpdateAppPermissions(new List<string> { "User.Read.All" });
            Assert.Equal(new[] { "AuditLog.Read.All" }, connection.GetMissingPermissions(permissions));
        }

        [Fact]
        public void TopologyDiscoversTheForestAndItsDomainsThroughTheADCmdlets()
        {
            // With no name, DiscoverForest returns the current forest and fills in its domains.
            // Given a child domain, it returns the forest root. An unknown name surfaces as a
            // PowerShell RuntimeException.
            Assert.Equal(PSHandlerTests.ADParameters["ForestName"], TopologyViewModel.DiscoverForest(null, out List<string> domains));
            Assert.Equal(PSHandlerTests.ADParameters["DomainNames"], domains);
            Assert.Equal("corp.example", TopologyViewModel.DiscoverForest("emea.corp.example", out domains));
            Assert.ThrowsAny<RuntimeException>(() => TopologyViewModel.DiscoverForest("nowhere.example", out domains));
        }

        [Fact]
        public void ADSessionRunsTheSelectedShippedIndicatorsAgainstTheStandIn()
        {
            (ConfigurationService configuration, _, AttackWindowService attackWindow) = Start();
            ConnectionService connection = new ConnectionService();
            connection.UpdateSelectedForestName("corp.example");
            connection.UpdateSelectedDomains(new List<string> { "corp.example", "emea.corp.example" });
            // Selects every indicator of the AD store, so the session runs both.
            configuration.UpdateSelection(SelectionStore(configuration, connection).GetIndicators().Select(i => i.UUID).ToList());
            ResultsService results = new ResultsService();
            // The results service gets its own factory over the same indicator configuration and
            // hands the session the store for AD.
            results.Initialize(new StoreFactory(((Store)configuration.GetStore()).IndicatorsConfig));
            Dictionary<string, object> parameters = new Dictionary<string, object>(PSHandlerTests.ADParameters)
            {
                ["StartAttackWindow"] = attackWindow.GetStartDate(),
                ["EndAttackWindow"] = attackWindow.GetEndDate()
            };
            PSHandlerSecurityIndicator handler = new PSHandlerSecurityIndicator();
            IndicatorsRunningSession session = new IndicatorsRunningSession(parameters, results.GetStoreByAdType(IndicatorsADType.AD), configuration.GetSettings(), handler);
            List<(string, ExecutionState)> changes = new List<(string, ExecutionState)>();
            int completions = 0;
            session.SessionIndicatorStateChanged += (sender, e) => changes.Add((e.Indicator.ShortName, e.State));
            session.SessionCompleted += (sender, e) => completions++;

            DateTime before = DateTime.UtcNow;

            // The assignment turns opt-in on and passes that same true to RunIndicators in one
            // expression.
            session.RunIndicators(configuration.IsOptInAllowed = true);

            // StartTime must fall between the moment just before the run and now.
            Assert.InRange(handler.StartTime, before, DateTime.UtcNow);
            // One completion event and two completed indicators are expected.
            Assert.Equal((IndicatorProgressState.Completed, 1, 2), (session.IndicatorProgressState, completions, session.ReportResult.CompletedCount));
            // The events are expected InProgress then Completed for one indicator before the next
            // begins, so the indicators run one after another in store order.
            Assert.Equal(new[] { ("PasswordNeverExpires", ExecutionState.InProgress), ("PasswordNeverExpires", ExecutionState.Completed),
                ("PrivilegedAccountsChanged", ExecutionState.InProgress), ("PrivilegedAccountsChanged", ExecutionState.Completed) }, changes);
            ReportResult total = session.ResultsStore.GetTotalResult();
            // Of the two selected indicators, one reported an issue and one was not relevant.
            Assert.Equal((2, 1, 1), (total.TotalSelectedCount, total.IOEsCount, total.NotRelevant));
            Dictionary<string, SecurityIndicatorResult> byName = session.ResultsStore.GetResultIndicators(true).ToDictionary(i => i.ShortName, i => i.ExecutionResult);
            // Three accounts are returned for this indicator, with a score of 70.
            Assert.Equal((ScriptStatus.Failed, 70), (byName["PasswordNeverExpires"].Status, byName["PasswordNeverExpires"].Score));
            Assert.Equal(new[] { "Administrator", "svc-backup", "mmuller" },
                byName["PasswordNeverExpires"].ResultObjects.Select(o => o.Properties["SamAccountName"].Value));
            // The shipped edition shows no attack window, so the script has no changes to look for.
            Assert.Equal((ScriptStatus.NotRelevant, 100, 0), (byName["PrivilegedAccountsChanged"].Status, byName["PrivilegedAccountsChanged"].Score, byName["PrivilegedAccountsChanged"].ResultObjects.Length));
            // The progress page's rows, as IndicatorsProgressViewModel.Initialize builds them from the store.
            Assert.Equal(new IndicatorProgressStatus?[] { IndicatorProgressStatus.Failed, IndicatorProgressStatus.NotRelevant }, new IndicatorProgressVmHelper().BuildDataItems(
                session.ResultsStore.GetResultCategories(true), session.ResultsStore.GetResultIndicators(true)).SelectMany(c => c.Indicators).Select(i => i.State));
        }

        [Fact]
        public async Task AbortedSessionStopsRelayingStatesAndStillCompletes()
        {
            // The first inline script sleeps for a minute, long enough for Abort to arrive while
            // it is running.
            IResultsStore store = PSHandlerTests.Results(true, false, "Start-Sleep -Seconds 60", "[pscustomobject]@{ Status = 'Pass' }");
            IndicatorsRunningSession session = new IndicatorsRunningSession(PSHandlerTests.ADParameters, store, new Settings(), new PSHandlerSecurityIndicator());
            ManualResetEventSlim started = new ManualResetEventSlim();
            int changes = 0, completions = 0;
            // Waiting for the first state change ensures RunIndicators is under way before Abort
            // is called.
            session.SessionIndicatorStateChanged += (sender, e) => { changes++; started.Set(); };
            session.SessionCompleted += (sender, e) => completions++;

            Task run = Task.Run(() => session.RunIndicators(true));
            Assert.True(started.Wait(TimeSpan.FromSeconds(30)));
            session.Abort();
            // WaitAsync bounds the wait at 30 seconds, so a session that ignores Abort fails the
            // test instead of running the full minute.
            await run.WaitAsync(TimeSpan.FromSeconds(30));

            // Only the first InProgress change is relayed. After Abort no further states are
            // raised, yet SessionCompleted still fires once and every indicator ends Aborted.
            Assert.Equal((1, 1, IndicatorProgressState.Completed), (changes, completions, session.IndicatorProgressState));
            Assert.All(store.GetResultIndicators(true), i => Assert.Equal(ExecutionState.Aborted, i.State));
        }

        [Fact]
        public void SessionWithNothingSelectedCompletesAtOnceAndOneWithoutParametersIsRefused()
        {
            IResultsStore store = PSHandlerTests.Results(true, false, "[pscustomobject]@{ Status = 'Pass' }");
            IndicatorsRunningSession refused = new IndicatorsRunningSession(new Dictionary<string, object>(), store, new Settings(), new PSHandlerSecurityIndicator());
            // An empty parameter dictionary is refused with ArgumentException, so the parameter
            // check comes before any indicator runs.
            Assert.Throws<ArgumentException>(() => refused.RunIndicators(true));

            // With the only indicator deselected there is nothing to run. The session still raises
            // SessionCompleted once and leaves the indicator NotStarted.
            store.GetResultIndicators(true).Single().Selected = false;
            IndicatorsRunningSession session = new IndicatorsRunningSession(PSHandlerTests.ADParameters, store, new Settings(), new PSHandlerSecurityIndicator());
            int completions = 0;
            session.SessionCompleted += (sender, e) => completions++;

            session.RunIndicators(true);

            Assert.Equal((1, IndicatorProgressState.Completed, ExecutionState.NotStarted), (completions, session.IndicatorProgressState, store.GetResultIndicators(false).Single().State));
        }
    }
}
