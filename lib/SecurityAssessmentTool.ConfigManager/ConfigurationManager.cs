/*
 * Loads the tool's JSON configuration files from one folder and builds the indicator list that a
 * run uses. Each Load or Read method deserializes one file into a field, and the getters return
 * those fields as they are, so a getter returns null until its loader has run. LoadIndicators
 * needs ReadConfiguration and LoadInnerSettingsFile to have run first. It turns the configured
 * script paths into full paths, appends the valid custom scripts, and marks each indicator's
 * signature state through a single PowerShell call. IncrementNumberOfExecutions writes the inner
 * settings back to the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.IndicatorsStore;
using Solbetec;

namespace SecurityAssessmentTool.ConfigManager
{
    public interface IConfigurationManager
    {
        void LoadSettingsFile();

        void LoadInnerSettingsFile();

        void ReadConfiguration();

        List<string> LoadIndicators(out string errorMsg);

        IndicatorsConfiguration GetConfiguration();

        Settings GetSettings();

        InnerSettings GetInnerSettings();

        void IncrementNumberOfExecutions();

        string GetLicenseEdition();

        string GetLicenseVersion();

        string GetPackageVersion();
    }

    /// <summary>
    /// Reads the files of the Configuration folder beside the application: the settings, the inner settings, the
    /// indicators configuration with its scripts, and the custom indicators' scripts.
    /// </summary>
    public class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Every file and subfolder name below is joined to the folder field, never to the working
        /// directory.
        /// </summary>
        public const string FolderName = "Configuration";
        private const string SettingsFileName = "Settings.json";
        private const string InnerSettingsFileName = "InnerSettings.json";
        private const string ConfigurationFileName = "IndicatorsConfiguration.json";
        private const string CustomIndicatorsFolderName = "CustomIndicators";

        private readonly SATLicense license;
        private readonly PackageVersion packageVersion;
        private readonly string folder;
        private Settings settings;
        private InnerSettings innerSettings;
        private IndicatorsConfiguration configuration;

        public ConfigurationManager(SATLicense license, PackageVersion packageVersion)
            : this(license, packageVersion, Path.Combine(AppContext.BaseDirectory, FolderName))
        {
        }

        /// <summary>
        /// Every file is read from this folder; the public constructor passes the Configuration
        /// folder under AppContext.BaseDirectory.
        /// </summary>
        internal ConfigurationManager(SATLicense license, PackageVersion packageVersion, string folder)
        {
            this.license = license;
            this.packageVersion = packageVersion;
            this.folder = folder;
        }

        public void LoadSettingsFile()
        {
            settings = Read<Settings>(SettingsFileName);
        }

        public void LoadInnerSettingsFile()
        {
            innerSettings = Read<InnerSettings>(InnerSettingsFileName);
        }

        public void ReadConfiguration()
        {
            configuration = Read<IndicatorsConfiguration>(ConfigurationFileName);
        }

        /// <summary>
        /// Resolves the indicators' scripts and checks their signatures; where the custom indicators feature is
        /// included, adds an indicator for each script of the CustomIndicators folder whose header fields are right.
        /// Returns the file names of the scripts whose signature is not valid (one that cannot be verified counts as
        /// not valid); errorMsg lists the custom scripts with faulty fields, one a line.
        /// </summary>
        public List<string> LoadIndicators(out string errorMsg)
        {
            List<string> faultyScripts = new List<string>();
            // Configured paths are relative to the folder, e.g. Scripts/A.ps1 becomes the folder
            // plus Scripts/A.ps1. Custom indicators already carry full paths, which is why they
            // are appended only after this step.
            configuration.Indicators.ForEach(i => i.ScriptPath = Path.Combine(folder, i.ScriptPath));
            string customFolder = Path.Combine(folder, CustomIndicatorsFolderName);
            if (innerSettings.FeatureFlags.CustomIndicators && Directory.Exists(customFolder))
            {
                // The files are sorted by name, so when two scripts claim the same ID, the first
                // in order is added and the later one is reported with a faulty ID. This works
                // because the ID check sees the indicators added so far.
                foreach (string file in Directory.GetFiles(customFolder, "*.ps1").OrderBy(f => f))
                {
                    Indicator indicator = ReadCustomIndicator(file, out List<string> faultyFields);
                    if (faultyFields.Count > 0)
                    {
                        // A line such as "Mine.ps1: ID, Targets"; a script reported here is left
                        // out of the configuration.
                        faultyScripts.Add(Path.GetFileName(file) + ": " + string.Join(", ", faultyFields));
                    }
                    else
                    {
                        configuration.Indicators.Add(indicator);
                    }
                }
            }

            // The result holds only the paths whose status is Valid. If the call throws, the
            // result is empty and every indicator, built-in or custom, is marked unsigned.
            List<string> signedPaths = GetValidlySignedPaths(configuration.Indicators.ConvertAll(i => i.ScriptPath));
            // Paths are compared ignoring case, as the path read back from PowerShell may differ
            // in casing from ScriptPath.
            configuration.Indicators.ForEach(i => i.IsSigned = signedPaths.Contains(i.ScriptPath, StringComparer.OrdinalIgnoreCase));
            errorMsg = string.Join("\n", faultyScripts);
            // Built-in and custom indicators alike; only file names are returned, not full paths.
            return configuration.Indicators.FindAll(i => !i.IsSigned).ConvertAll(i => Path.GetFileName(i.ScriptPath));
        }

        public IndicatorsConfiguration GetConfiguration()
        {
            return configuration;
        }

        public Settings GetSettings()
        {
            return settings;
        }

        public InnerSettings GetInnerSettings()
        {
            return innerSettings;
        }

        public void IncrementNumberOfExecutions()
        {
            innerSettings.NumberOfExecutions++;
            // Overwrites the whole file, feature flags included, with the settings held in memory.
            // If LoadInnerSettingsFile has not run, innerSettings is null and the increment
            // throws.
            File.WriteAllText(Path.Combine(folder, InnerSettingsFileName), JsonConvert.SerializeObject(innerSettings, Formatting.Indented));
        }

        public string GetLicenseEdition()
        {
            return license.Edition;
        }

        public string GetLicenseVersion()
        {
            return license.Version;
        }

        public string GetPackageVersion()
        {
            return packageVersion.ToString();
        }

        private T Read<T>(string fileName)
        {
            // A missing file throws from File.ReadAllText, and the exception goes to the caller.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(folder, fileName)));
        }

        /// <summary>
        /// A custom script declares its indicator in its first block comment, a "Field: value" a line: ID (a new
        /// Guid), Name, Category (a category's name), Severity, Weight, Targets (AD and/or AAD), Description, and
        /// optionally LikelihoodOfCompromise and Permissions (comma-separated).
        /// </summary>
        private Indicator ReadCustomIndicator(string file, out List<string> faultyFields)
        {
            // Only the first <# ... #> block is read. Without one the header is empty, so ID,
            // Name, Severity, Weight, Targets and Description are all reported faulty.
            string header = Regex.Match(File.ReadAllText(file), @"<#(.*?)#>", RegexOptions.Singleline).Groups[1].Value;
            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each "Field: value" line, with the value trimmed; a repeated field keeps its last
            // value, and field names match ignoring case.
            foreach (Match match in Regex.Matches(header, @"^\s*(\w+)\s*:\s*(.*?)\s*$", RegexOptions.Multiline))
            {
                fields[match.Groups[1].Value] = match.Groups[2].Value;
            }
            // An empty value counts as missing, so "Name:" alone fails the Name check.
            Func<string, string> field = name => fields.TryGetValue(name, out string value) && value.Length > 0 ? value : null;

            faultyFields = new List<string>();
            // The ID must parse and must not belong to a configured indicator or to a custom one
            // added earlier in this load.
            if (!Guid.TryParse(field("ID"), out Guid id) || configuration.Indicators.Exists(i => i.UUID == id))
            {
                faultyFields.Add("ID");
            }
            Category category = configuration.Categories.Find(c => string.Equals(c.Name, field("Category"), StringComparison.OrdinalIgnoreCase));
            // "AD, AAD" gives [AD, AAD]. Any other word, "Hybrid" or a lower-case "ad", maps to
            // All, and so does a missing field, since splitting an empty string yields one empty
            // entry; the Targets check then rejects All.
            List<IndicatorsADType> targets = (field("Targets") ?? string.Empty).Split(',').Select(t => t.Trim())
                .Select(t => t == IndicatorsADType.AD.ToString() ? IndicatorsADType.AD : t == IndicatorsADType.AAD.ToString() ? IndicatorsADType.AAD : IndicatorsADType.All)
                .Distinct().ToList();
            // Accepts a name or a number, ignoring case; IsDefined rejects a number such as "5"
            // that parses but names no member.
            bool isSeverity = Enum.TryParse(field("Severity"), true, out Severity severity) && Enum.IsDefined(typeof(Severity), severity);
            // Negative or non-integer weights fail, so "-1" and "2.5" are both reported.
            bool isWeight = int.TryParse(field("Weight"), out int weight) && weight >= 0;
            foreach (var check in new[] { ("Name", field("Name") != null), ("Category", category != null), ("Severity", isSeverity),
                ("Weight", isWeight), ("Targets", !targets.Contains(IndicatorsADType.All)), ("Description", field("Description") != null) })
            {
                if (!check.Item2)
                {
                    faultyFields.Add(check.Item1);
                }
            }

            // The indicator is built even when fields are faulty, and the caller then discards it.
            // CategoryID is 0 when no category matched.
            return new Indicator
            {
                UUID = id,
                Name = field("Name"),
                ShortName = Path.GetFileNameWithoutExtension(file),
                Description = field("Description"),
                CategoryID = category?.ID ?? 0,
                Weight = weight,
                Severity = severity,
                LikelihoodOfCompromise = field("LikelihoodOfCompromise") ?? string.Empty,
                SecurityFrameworks = new List<SecurityFramework>(),
                Targets = targets,
                Permissions = (field("Permissions") ?? string.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList(),
                CustomIndicator = true,
                ScriptPath = file
            };
        }

        private static List<string> GetValidlySignedPaths(List<string> paths)
        {
            try
            {
                using (PowerShell powerShell = PowerShell.Create())
                {
                    // Every path goes in one call, which returns one signature object per file.
                    // The Path read back from each is what gets matched against ScriptPath.
                    return powerShell.AddCommand("Get-AuthenticodeSignature").AddParameter("FilePath", paths.ToArray()).Invoke()
                        .Where(s => s.Properties["Status"]?.Value?.ToString() == "Valid")
                        .Select(s => s.Properties["Path"].Value.ToString()).ToList();
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged; the empty list makes every script count as not
                // validly signed.
                Logger.TraceWarning("The scripts' signatures could not be verified", ex);
                return new List<string>();
            }
        }
    }
}
