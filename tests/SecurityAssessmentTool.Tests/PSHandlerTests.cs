/*
 * Tests how PSHandlerSecurityIndicator records scripts that cannot give a usable result. Results
 * writes each script to a temp .ps1 file, wraps it in a selected AD indicator of one category, and
 * builds the results store through StoresTests.Results. The test sets up a handler with
 * ADParameters, the store, default Settings and an opt-in flag, then calls RunIndicators and reads
 * the single result back. The static constructor prepends the test Modules folder to PSModulePath
 * before the class is used, so scripts can load the AD module by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec.PSSecurityIndicatorResult;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class PSHandlerTests
    {
        /// <summary>
        /// The parameters given to every script; they are internal so ReportTests can run the
        /// shipped indicators with them too.
        /// </summary>
        internal static readonly Dictionary<string, object> ADParameters = new Dictionary<string, object>
        {
            ["ForestName"] = "corp.example",
            ["DomainNames"] = new[] { "corp.example", "emea.corp.example" },
            ["StartAttackWindow"] = new DateTime(2024, 6, 9),
            ["EndAttackWindow"] = new DateTime(2024, 6, 14)
        };

        /// <summary>
        /// The variable is set for the whole process, so runspaces created later in any test see
        /// the extra module folder.
        /// </summary>
        static PSHandlerTests()
        {
            // The Active Directory stand-in module, found by name as the real one is on Windows.
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(AppContext.BaseDirectory, "Modules") + Path.PathSeparator +
                Environment.GetEnvironmentVariable("PSModulePath"));
        }

        // One selected AD indicator for each script, written to a temporary file.
        internal static ResultsStore.ResultsStore Results(bool signed, bool custom, params string[] scripts)
        {
            // A single category with ID 1, which every indicator below refers to.
            IndicatorsConfiguration configuration = new IndicatorsConfiguration { Categories = { new Category { ID = 1, Name = "Tests" } } };
            foreach (string script in scripts)
            {
                // A GUID file name keeps scripts apart; the files are not removed afterwards.
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ps1");
                File.WriteAllText(path, script);
                // The script text doubles as the indicator's name.
                configuration.Indicators.Add(new Indicator
                {
                    UUID = Guid.NewGuid(), Name = script, CategoryID = 1, Selected = true, Targets = new List<IndicatorsADType> { IndicatorsADType.AD },
                    ScriptPath = path, IsSigned = signed, CustomIndicator = custom
                });
            }
            return StoresTests.Results(configuration, IndicatorsADType.AD);
        }

        /// <summary>
        /// Rows 1 to 3 fail while executing. Row 4 completes, but its unknown status becomes Error,
        /// keeping its message and its one object. Row 5 is unsigned and row 6 is custom without
        /// opt-in, so neither runs and both end Failed.
        /// </summary>
        [Theory]
        [InlineData("throw 'boom'", true, false, true, ExecutionState.Failed, "boom")]
        [InlineData("Write-Error 'bad'", true, false, true, ExecutionState.Failed, "bad")]
        [InlineData("param(", true, false, true, ExecutionState.Failed, null)]
        [InlineData("[pscustomobject]@{ Status = 'Bogus'; ResultMessage = 'odd'; ResultObjects = [pscustomobject]@{ A = 1 } }", true, false, true, ExecutionState.Completed, "odd")]
        [InlineData("[pscustomobject]@{ Status = 'Pass' }", false, false, false, ExecutionState.Failed, null)]
        [InlineData("[pscustomobject]@{ Status = 'Pass' }", true, true, false, ExecutionState.Failed, null)]
        public void ScriptsThatCannotRunOrReportNoStatusEndInError(string script, bool signed, bool custom, bool optedIn, ExecutionState state, string message)
        {
            ResultsStore.ResultsStore results = Results(signed, custom, script);
            int completions = 0;
            // ExecutionCompleted must fire exactly once, even for a script that never ran.
            results.ExecutionCompleted += (sender, e) => completions++;
            PSHandlerSecurityIndicator handler = new PSHandlerSecurityIndicator();
            handler.Initialize(ADParameters, results, new Settings(), optedIn);

            handler.RunIndicators();

            ResIndicator indicator = results.GetResultIndicators(true).Single();
            Assert.Equal((state, ScriptStatus.Error), (indicator.State, indicator.ExecutionResult.Status));
            // Result objects survive only for the completed row; in the other rows the array is
            // null.
            Assert.Equal(state == ExecutionState.Completed ? 1 : (int?)null, indicator.ExecutionResult.ResultObjects?.Length);
            // A null expected message becomes the empty string, so those rows only require that a
            // result message exists.
            Assert.Contains(message ?? string.Empty, indicator.ExecutionResult.ResultMessage);
            Assert.Equal(1, completions);
        }
    }
}
