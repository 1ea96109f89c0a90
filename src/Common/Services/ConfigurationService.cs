/*
 * Loads the settings, inner settings and indicator configuration through a configuration manager,
 * and holds an indicators store built from that configuration. Initialize must run first, because
 * every other member except SetStore reads the manager. LoadIndicators then records the unsigned
 * script names and the faulty-field error. InitStore, or SetStore, must run before GetStore and
 * the selection updates, which act on the held store.
 */
using DevExpress.Mvvm.UI;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using System;
using System.Collections.Generic;
using System.Linq;
using Solbetec;

namespace SecurityAssessmentTool.Common.Services
{
    /// <summary>
    /// Service for initializing the indicators stores.
    /// </summary>
    public class ConfigurationService : ServiceBase, IConfigurationService
    {
        private IIndicatorsStore store;
        private IConfigurationManager manager;

        public bool IsOptInAllowed { get; set; }

        public string FaultyFieldsError { get; set; }

        public List<String> UnsignedScriptsNames { get; set; }

        public bool IsCustomIndicatorsFeatureIncluded => manager.GetInnerSettings().FeatureFlags.CustomIndicators;

        public bool IsAzureCredentialsFileAllowed => manager.GetInnerSettings().FeatureFlags.AllowAzureCredentials;

        public IIndicatorsStore GetStore()
        {
            // Returns the store's Clone result, not the held instance, and the cast requires the
            // held store to be a concrete Store, including one passed to SetStore.
            return ((Store)store).Clone() as IIndicatorsStore;
        }

        public Settings GetSettings()
        {
            return manager.GetSettings();
        }

        public InnerSettings GetInnerSettings()
        {
            return manager.GetInnerSettings();
        }

        /// <summary>
        /// Initializes the manager by loading the settings files and reading the configuration.
        /// </summary>
        /// <exception cref="InvalidOperationException">This instance is already initialized.</exception>
        public void Initialize(SATLicense license, PackageVersion packageVersion)
        {
            // These two are reset before the guard, so a repeated call that throws still clears
            // the previous error text and script names.
            FaultyFieldsError = string.Empty;
            UnsignedScriptsNames = new List<String>();
            // A store passed to SetStore also counts as initialized, so calling SetStore before
            // Initialize makes Initialize throw.
            if (manager != null || store != null)
            {
                throw new InvalidOperationException("Already Initialized");
            }

            manager = new ConfigurationManager(license, packageVersion);

            // ReadConfiguration runs last, after both settings files are loaded.
            manager.LoadSettingsFile();
            manager.LoadInnerSettingsFile();
            manager.ReadConfiguration();
        }

        public void LoadIndicators()
        {
            string errorMsg;
            // Both properties are replaced on each call, so a later load discards the earlier
            // error text and names.
            UnsignedScriptsNames = manager.LoadIndicators(out errorMsg);
            FaultyFieldsError = errorMsg;
        }

        public void InitStore()
        {
            var factory = new StoreFactory(manager.GetConfiguration());
            // The store is always built for every AD type, whatever type the connection is
            // configured for.
            store = factory.GetStore(IndicatorsADType.All);
        }

        public IndicatorsConfiguration GetConfiguration()
        {
            return manager.GetConfiguration();
        }

        public void UpdateSelection(List<Guid> selectedUUIDs)
        {
            store.UpdateSelection(selectedUUIDs);
        }

        public void UpdateFilteredSelection(List<Tuple<Guid, bool?>> filteredIndicators)
        {
            store.UpdateFilteredSelection(filteredIndicators);
        }

        public void ExecutionStarted()
        {
            manager.IncrementNumberOfExecutions();
        }

        public string GetLicenseEdition()
        {
            return manager.GetLicenseEdition();
        }

        public string GetLicenseVersion()
        {
            return manager.GetLicenseVersion();
        }

        public string GetPackageVersion()
        {
            return manager.GetPackageVersion();
        }

        public void SetStore(IIndicatorsStore store)
        {
            this.store = store;
        }

    }
}
