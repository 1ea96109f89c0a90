/*
 * Tests how configuration is loaded and read. Load builds a ConfigurationManager from the shipped
 * license, a fixed package version and, optionally, another folder. It then calls
 * LoadSettingsFile, LoadInnerSettingsFile and ReadConfiguration, so every test reads settings only
 * after all three have run. Tests that write files first take a private copy of the shipped folder
 * from CopyOfShipped, which leaves the build output untouched. The checks cover the shipped
 * values, custom indicator scripts accepted or rejected under the feature flag, the execution
 * counter kept across reloads, and the PowerShell execution policy; ReportTests also reuses Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.PowerShell;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class ConfigManagerTests
    {
        /// <summary>
        /// The configuration folder beside the test binaries, named by
        /// ConfigurationManager.FolderName.
        /// </summary>
        private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, ConfigurationManager.FolderName);

        // The shipped configuration, in the order ConfigurationService loads it.
        internal static ConfigurationManager Load(string folder = null)
        {
            // The license always comes from the shipped folder, even when the settings come from a
            // copy.
            SATLicense license = SATLicense.Load(Path.Combine(Shipped, "License.json"));
            // A fixed version, so the first test can check that GetPackageVersion gives back
            // 1.2.3.
            PackageVersion version = new PackageVersion(new Version(1, 2, 3));
            // A null folder picks the constructor without a folder argument, which reads the
            // manager's own default folder.
            ConfigurationManager manager = folder == null ? new ConfigurationManager(license, version) : new ConfigurationManager(license, version, folder);
            manager.LoadSettingsFile();
            manager.LoadInnerSettingsFile();
            manager.ReadConfiguration();
            return manager;
        }

        private static string CopyOfShipped()
        {
            // Each call gets a new GUID-named folder under the temp path, so tests that write
            // files don't share one; nothing deletes it afterwards.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            foreach (string file in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
            {
                // The relative path keeps subfolders as they are; the directory has to exist
                // before File.Copy, which does not create it.
                string target = Path.Combine(folder, Path.GetRelativePath(Shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return folder;
        }

        [Fact]
        public void ShippedConfigurationLoadsAndItsUnverifiableScriptsCountAsUnsigned()
        {
            ConfigurationManager manager = Load();

            // LoadIndicators returns the file names of the scripts that count as unsigned and
            // reports faulty custom scripts through errorMsg.
            List<string> unsigned = manager.LoadIndicators(out string errorMsg);

            Assert.Equal(new[] { "PasswordNeverExpires.ps1", "PrivilegedAccountsChanged.ps1", "GuestUsers.ps1", "SyncedPrivilegedAccounts.ps1" }, unsigned);
            Assert.Empty(errorMsg);
            // Every shipped indicator must point at an existing script and still be marked
            // unsigned.
            Assert.All(manager.GetConfiguration().Indicators, i => Assert.True(File.Exists(i.ScriptPath) && !i.IsSigned));
            Assert.Equal(3, manager.GetConfiguration().Categories.Count);
            Assert.Equal(4, manager.GetConfiguration().ANSSILevels.Count);
            // The three numeric settings are compared as one tuple, so a mismatch shows all three
            // values.
            Assert.Equal((30, 180, 100), (manager.GetSettings().AttackWindowDefaultNumOfDays, manager.GetSettings().AttackWindowMaxNumOfDays, manager.GetSettings().MaxNumScriptResultsInReport));
            Assert.Equal("https://graph.microsoft.com", manager.GetSettings().GraphBaseUrl);
            Assert.True(manager.GetInnerSettings().FeatureFlags.CustomIndicators);
            Assert.False(manager.GetInnerSettings().FeatureFlags.AllowAzureCredentials);
            Assert.Equal("Community", manager.GetLicenseEdition());
            // GetPackageVersion returns a string that must parse back to the version passed in
            // Load.
            Assert.Equal(new Version(1, 2, 3), new Version(manager.GetPackageVersion()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CustomScriptsLoadOnlyWithTheFeatureAndFaultyOnesAreReported(bool featureIncluded)
        {
            string folder = CopyOfShipped();
            // The flag is lower-cased because bool.ToString gives "True" or "False", which are not
            // JSON literals; the file holds only this flag.
            File.WriteAllText(Path.Combine(folder, "InnerSettings.json"), "{ \"FeatureFlags\": { \"CustomIndicators\": " + featureIncluded.ToString().ToLower() + " } }");
            Directory.CreateDirectory(Path.Combine(folder, "CustomIndicators"));
            Guid id = Guid.NewGuid();
            File.WriteAllText(Path.Combine(folder, "CustomIndicators", "Good.ps1"), "<#\nID: " + id + "\nName: Stale admins\nCategory: privileged access\n" +
                "Severity: critical\nWeight: 3\nTargets: AD, AAD\nDescription: Lists stale admins.\nPermissions: AAD.GraphAPI/User.Read.All\n#>\n'x'");
            // Every field here is rejected: the ID, the missing Name line, an unknown category, a
            // numeric severity, a non-numeric weight and the "All" target.
            File.WriteAllText(Path.Combine(folder, "CustomIndicators", "Bad.ps1"), "<#\nID: 5b0c4a2e-7d1f-4c39-9a8e-2f6d1b3c4e01\nCategory: Nowhere\n" +
                "Severity: 5\nWeight: x\nTargets: AD, All\nDescription: Duplicate.\n#>\n'x'");
            ConfigurationManager manager = Load(folder);

            List<string> unsigned = manager.LoadIndicators(out string errorMsg);

            // The CustomIndicator flag separates the scripts read from CustomIndicators from the
            // shipped ones.
            List<Indicator> custom = manager.GetConfiguration().Indicators.FindAll(i => i.CustomIndicator);
            if (featureIncluded)
            {
                // The format is the file name, a colon, then the faulty field names,
                // comma-separated in header order.
                Assert.Equal("Bad.ps1: ID, Name, Category, Severity, Weight, Targets", errorMsg);
                Indicator good = Assert.Single(custom);
                Assert.Equal((id, "Good", 2, Severity.Critical, 3), (good.UUID, good.ShortName, good.CategoryID, good.Severity, good.Weight));
                Assert.Equal(new[] { IndicatorsADType.AD, IndicatorsADType.AAD }, good.Targets);
                Assert.Equal(new[] { "AAD.GraphAPI/User.Read.All" }, good.Permissions);
                // Custom unsigned scripts come after the shipped ones in the returned list.
                Assert.Equal("Good.ps1", unsigned.Last());
            }
            else
            {
                Assert.Empty(errorMsg);
                Assert.Empty(custom);
                // With the flag off, the custom folder is ignored entirely: only the four shipped
                // scripts are listed, and Bad.ps1 raises no error.
                Assert.Equal(4, unsigned.Count);
            }
        }

        [Fact]
        public void ExecutionsAreCountedOnDisk()
        {
            string folder = CopyOfShipped();
            ConfigurationManager manager = Load(folder);

            // Each increment has to reach the file on disk, because the check reads it through a
            // fresh manager.
            manager.IncrementNumberOfExecutions();
            manager.IncrementNumberOfExecutions();

            ConfigurationManager reloaded = Load(folder);
            Assert.Equal(2, reloaded.GetInnerSettings().NumberOfExecutions);
            // Rewriting the counter must keep the other inner settings, here the shipped feature
            // flag.
            Assert.True(reloaded.GetInnerSettings().FeatureFlags.CustomIndicators);
        }

        [Fact]
        public void ExecutionPolicyIsReadThroughPowerShell()
        {
            // Whatever string is returned must parse as the PowerShell ExecutionPolicy enum.
            Assert.True(Enum.TryParse(new PreRequesitesService().GetPowershellExecutionPolicy(), out ExecutionPolicy policy));
        }
    }
}
