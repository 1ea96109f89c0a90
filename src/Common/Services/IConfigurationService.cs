/*
 * Contract for a configuration service initialized from a license and a package version. It hands
 * out the indicators store, configuration and settings, and reports the license edition, license
 * version and package version. It records indicator selection by Guid, including a filtered form
 * that pairs each Guid with a nullable bool. Feature flags, a faulty-fields error string and
 * unsigned script names are carried as properties.
 */
using System.Collections.Generic;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;

namespace SecurityAssessmentTool.Common.Services
{
    public interface IConfigurationService
    {
        bool IsOptInAllowed { get; set; }

        bool IsCustomIndicatorsFeatureIncluded { get; }

        bool IsAzureCredentialsFileAllowed { get; }

        string FaultyFieldsError { get; set; }

        List<string> UnsignedScriptsNames { get; set; }

        void Initialize(SATLicense license, PackageVersion packageVersion);

        IIndicatorsStore GetStore();

        IndicatorsConfiguration GetConfiguration();

        Settings GetSettings();

        void UpdateSelection(List<System.Guid> selectedUUIDs);

        void ExecutionStarted();

        string GetLicenseEdition();

        string GetLicenseVersion();

        string GetPackageVersion();

        void SetStore(IIndicatorsStore store);

        void LoadIndicators();

        void InitStore();

        void UpdateFilteredSelection(List<System.Tuple<System.Guid, bool?>> filteredIndicators);
    }
}
