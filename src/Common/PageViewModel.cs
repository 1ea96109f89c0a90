using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using Newtonsoft.Json;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Common.Utils;
using System;

namespace SecurityAssessmentTool.Common
{
    /// <summary>
    /// Class for parent view models. All view models should inherit this class. Don't inherit directly from baseviewmodel.
    /// </summary>
    public abstract class PageViewModel : INavigationSupportAdditionalInformation
    {
        private PageTypeNavigationUtil moduleNavigation = new PageTypeNavigationUtil();
        private bool hasCustomIndicators;

        public virtual bool? AllSelectedCheckbox { get; set; } = true; 

        protected PageViewModel()
        {
            // Initialize runs on every Navigated event for this page, so it must tolerate being
            // called more than once.
            var events = ModuleManager.DefaultManager.GetEvents(this);
            events.Navigated += OnNavigated;

            // Design mode never navigates, so Initialize is called here directly to give the
            // designer data.
            if (this.IsInDesignMode())
                Initialize();

            // This flag is computed once, here, and is false when ConfigurationService is null.
            // Later configuration changes do not alter next/prev navigation.
            hasCustomIndicators = (ConfigurationService != null) ? (ConfigurationService.IsCustomIndicatorsFeatureIncluded && ConfigurationService.UnsignedScriptsNames.Count > 0) : false;
        }

        /// <summary>
        /// Page type identification property.
        /// </summary>
        public PageType Type { get; set; }

        /// <summary>
        /// Type is assigned only after the parameterless constructor has run, including its
        /// design-mode Initialize call.
        /// </summary>
        public PageViewModel(PageType type) : this()
        {
            Type = type;
        }

        #region Services

        /// <summary>
        /// Service for establishing connection with target Active Directory.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IConnectionService ConnectionService
        {
            // DevExpress POCO view models override these getters to resolve the service.
            // PreferParents searches parent view models' containers first.
            get { return null; }
        }

        /// <summary>
        /// Service for all messagebox window showings.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IMessageBoxServiceCustom MessageBoxService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for retrieving data from result store and managing connection.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IResultService ResultsService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for retrieving application configuration information.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IConfigurationService ConfigurationService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for retrieving edition property value.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IEditionService EditionService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for writing report to HTML.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IHTMLSATFinalReportWriterService HTMLCreationService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for opening save file dialog.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.LocalOnly)]
        protected virtual ISaveFileDialogService SaveFileDialogService
        {
            // LocalOnly resolves the dialog services from this view model's own container, never
            // from a parent.
            get { return null; }
        }

        /// <summary>
        /// Service for opening a dialog for selecting directory.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.LocalOnly)]
        protected virtual IFolderBrowserDialogService SaveToFolderDialogService
        {
            get { return null; }
        }

        /// <summary>
        /// Service for handling modal popups that contain the attack information.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IAttackWindowService AttackWindowService
        {
            get { return null; }
        }

        #endregion

        public virtual bool CanShowAdditionalInformationMenu() { return true; }

        public virtual int GetSelectedNodesCount() { return 0; }

        /// <summary>
        /// Method for navigation output.
        /// </summary>
        protected void GoToNextPage()
        {
            // EditionService must resolve here. The edition and the custom indicators flag
            // together choose the next page.
            NavigateToModule(moduleNavigation.GetNextModuleKey(this.Type, this.hasCustomIndicators, this.EditionService.Edition));
        }

        /// <summary>
        /// Method for navigation output.
        /// </summary>
        protected void GoToPrevPage()
        {
            NavigateToModule(moduleNavigation.GetPrevModuleKey(this.Type, this.hasCustomIndicators, this.EditionService.Edition));
        }

        /// <summary>
        /// Method for navigation output. Returns next (main) module view model.
        /// </summary>
        /// <returns></returns>
        protected string GetNextModuleKey()
        {
            // Unlike GoToNextPage, this passes a null edition.
            return moduleNavigation.GetNextModuleKey(this.Type, this.hasCustomIndicators, null);
        }

        /// <summary>
        /// Method for rescanning from fourth views. Navigates to the opt in page if there are unsigned custom scripts, otherwise to the topology page.
        /// </summary>
        protected void Rescan()
        {
            // Rescan reads the configuration again instead of using the cached flag. It goes to
            // OptIn only when the feature is included and there is at least one unsigned script
            // name.
            if (ConfigurationService.IsCustomIndicatorsFeatureIncluded)
            {
                if (ConfigurationService.UnsignedScriptsNames != null)
                {
                    if (ConfigurationService.UnsignedScriptsNames.Count > 0)
                    {
                        NavigateToModule(PageType.OptIn.ToString());
                        return;
                    }
                }
            }

            NavigateToModule(PageType.Topology.ToString());
        }

        protected virtual void OnNavigated(object sender, NavigationEventArgs e) 
        {
            Initialize();
        }

        protected abstract void Initialize();

        private void NavigateToModule(string moduleName)
        {
            // All page navigation goes through the NavigationTop region.
            ModuleManager.DefaultManager.Navigate(Regions.NavigationTop, moduleName);
        }

    }

    /// <summary>
    /// These strings are the region names passed to ModuleManager, so they must match the names the
    /// views register.
    /// </summary>
    public static class Regions
    {
        public static readonly string MainWindow = "MainWindow";
        public static readonly string Content = "Content";
        public static readonly string Navigation = "Navigation";
        public static readonly string NavigationTop = "NavigationTop";
    }
}
