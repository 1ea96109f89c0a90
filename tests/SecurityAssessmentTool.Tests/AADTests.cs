/*
 * Tests the Azure AD connection and the AAD and Hybrid indicators against a local HTTP server that
 * AADServer.Create builds from aad.json, and reads the expected values from that same file. Start
 * launches the server on port 0 so the OS picks a free port. It then initialises the services
 * through AppTests.Start and points the sign-in and Graph base URLs at the server's bound address.
 * Each test disposes the server with await using, so the port is released even when an assertion
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Helpers;
using SecurityAssessmentTool.PoSh;
using Solbetec.PSSecurityIndicatorResult;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class AADTests
    {
        /// <summary>
        /// Parsed once for the class. The server is created from the same file, so an edit to
        /// aad.json moves both the served data and the expected values.
        /// </summary>
        private static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "aad.json")));

        // The sign-in and Graph stand-in on a free port, and the configuration service as the program's start initialises it, its settings pointed at the stand-in.
        private static async Task<(WebApplication, ConfigurationService)> Start()
        {
            WebApplication server = AADServer.AADServer.Create("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "aad.json"));
            await server.StartAsync();
            (ConfigurationService configuration, _, _) = AppTests.Start();
            // Urls holds the real bound address only after StartAsync, and Single expects exactly
            // one. Both settings get it because this one server answers both sign-in and Graph
            // calls.
            configuration.GetSettings().AADLoginBaseUrl = configuration.GetSettings().GraphBaseUrl = server.Urls.Single();
            return (server, configuration);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ConnectionReadsTheTenantNameAndGrantedPermissionsOnlyWithTheRightSecret(bool rightSecret)
        {
            (WebApplication server, ConfigurationService configuration) = await Start();
            await using (server)
            {
                // The connection takes the base URLs from the configuration service that the program registers.
                ServiceContainer.Default.RegisterService(configuration);
                // In the wrong-secret case the literal "wrong" replaces the data file's secret, so
                // only the secret differs between the two runs.
                AADConnection connection = new AADConnection((string)Data["Tenant"], (string)Data["AppId"], rightSecret ? (string)Data["Secret"] : "wrong");
                // The registration is needed only while the constructor runs. Removing it at once
                // keeps the shared ServiceContainer.Default free of this test's configuration.
                ServiceContainer.Default.UnregisterService(configuration);

                Assert.Equal(rightSecret, connection.TestConnectionToAAD());
                Assert.Equal(rightSecret ? (string)Data["OrganizationName"] : null, connection.TenantName);
                // On success the permissions are expected sorted, so the order of GrantedRoles in
                // the file does not matter. On failure both the tenant name and the permissions
                // are expected null.
                Assert.Equal(rightSecret ? Data["GrantedRoles"].Values<string>().OrderBy(r => r) : null, connection.PermissionsList);
            }
        }

        // The AAD and Hybrid sessions' parameters, as IndicatorsProgressViewModel builds them; the Hybrid indicator also reads the AD stand-in.
        [Fact]
        public async Task ShippedAADAndHybridIndicatorsRunAgainstTheStandIns()
        {
            (WebApplication server, ConfigurationService configuration) = await Start();
            await using (server)
            {
                // Copies the AD parameters and adds the tenant ones, so one dictionary serves both
                // the AAD and the Hybrid run.
                Dictionary<string, object> parameters = new Dictionary<string, object>(PSHandlerTests.ADParameters)
                {
                    ["TenantId"] = (string)Data["Tenant"], ["TenantAppId"] = (string)Data["AppId"], ["TenantAppSecret"] = (string)Data["Secret"]
                };
                // Each call builds a fresh results store for one AD type, runs its indicators, and
                // returns the result of its single indicator. Single fails if the type yields more
                // or fewer than one.
                Func<IndicatorsADType, SecurityIndicatorResult> run = type =>
                {
                    ResultsStore.ResultsStore results = StoresTests.Results(configuration.GetConfiguration(), type);
                    PSHandlerSecurityIndicator handler = new PSHandlerSecurityIndicator();
                    handler.Initialize(parameters, results, configuration.GetSettings(), true);
                    handler.RunIndicators();
                    return results.GetResultIndicators(true).Single().ExecutionResult;
                };

                SecurityIndicatorResult guests = run(IndicatorsADType.AAD);
                List<JToken> expected = Data["Users"].Where(u => (string)u["userType"] == "Guest").ToList();
                // The expected score falls by 10 for each guest in the data file: two guests give
                // 100 - 20 = 80.
                Assert.Equal((ScriptStatus.Failed, 100 - 10 * expected.Count), (guests.Status, guests.Score));
                Assert.Equal(expected.Select(u => (string)u["userPrincipalName"]), guests.ResultObjects.Select(o => o.Properties["UserPrincipalName"].Value));
                // The attack-window flag is expected true for the first guest and false for the
                // second, in the data file's order.
                Assert.Equal(new object[] { true, false }, guests.ResultObjects.Select(o => o.Properties["InAttackWindow"].Value));
                SecurityIndicatorResult synced = run(IndicatorsADType.Hybrid);
                // The AD stand-in's Domain Admins (nested groups included) that the data file marks synchronized.
                Assert.Equal(ScriptStatus.Failed, synced.Status);
                Assert.Equal(new[] { "asmith@corp.example", "pdupont@emea.corp.example" }, synced.ResultObjects.Select(o => o.Properties["UserPrincipalName"].Value));
            }
        }
    }
}
