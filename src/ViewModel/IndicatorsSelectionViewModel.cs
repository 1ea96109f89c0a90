/*
 * Backs the page where indicators, grouped under categories, are picked before tests run.
 * Initialize builds an indicator store for the configured AD type and registers it with
 * ConfigurationService. Each later filter or select call fetches that store back, changes the
 * indicator list or its Selected flags, and rebuilds IndicatorsTree through the helper, after
 * which the count and all-selected properties are recomputed. Filter methods first push the
 * current tree's checks to ConfigurationService, because each rebuild replaces the tree. RunTests
 * stops with a message box when selected indicators need missing permissions; moving on to the
 * next page saves the selection and sets up ResultsService.
 */
namespace SecurityAssessmentTool.ViewModel
{
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.ModuleInjection;
    using DevExpress.Mvvm.POCO;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using SecurityAssessmentTool.Common;
    using Solbetec;

    using IndicatorsStore;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Location = System.Drawing.Point;
    using SecurityAssessmentTool.Controls.MessageBoxCommon;
    using SecurityAssessmentTool.Common.Utils;

    /// <summary>
    /// ViewModelSource generates a subclass in which the virtual properties raise change
    /// notifications and public methods become commands, with the matching Can methods as their
    /// CanExecute.
    /// </summary>
    [POCOViewModel]
    public class IndicatorsSelectionViewModel : PageViewModel, Common.Navigation.INavigationSupportRunTests,
        Common.Navigation.INavigationSupportPrevious
    {
        /// <summary>
        /// Common node shape for the tree; CurrentNode holds either a category or an indicator
        /// through this type.
        /// </summary>
        public class BaseObject
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public Int32 Weight { get; set; }
            public string TextForSearch { get; set; }
            /// <summary>
            /// Nullable; the counts in this class treat only true as checked, so null and false
            /// alike are not counted.
            /// </summary>
            public bool? IsChecked { get; set; }
            public bool IsCategory { get; set; }
            public bool IsIndicator { get; set; }
        }

        public class CategoryObject : BaseObject
        {
            public Int32 ID { get; set; }
            public Int32 IndicatorsCount { get; set; }
            public ObservableCollection<IndicatorObject> Indicators { get; set; } = new ObservableCollection<IndicatorObject>();
        }

        public class IndicatorObject : BaseObject
        {
            public Guid UUID { get; set; }
            public Severity Severity { get; set; }
            public string LikelihoodOfCompromise { get; set; }
            public List<SecurityFramework> SecurityFrameworks { get; set; }
            public List<IndicatorsADType> Targets { get; set; }
            public List<string> Permissions { get; set; }
            public bool CustomIndicator { get; set; }
        }

        private IIndicatorSelectionVMHelper helper;
        /// <summary>
        /// Compared with the details viewer's extent height: content lower than this keeps that
        /// viewer's scroll bar hidden.
        /// </summary>
        private int maxTextLengthWithoutScroll = 346;

        public virtual ObservableCollection<CategoryObject> IndicatorsTree { get; set; }
        public virtual Int32 TotalSelectedIndicatorsCount { get; set; }
        public virtual Int32 TotalIndicatorsCount { get; set; }
        public virtual Int32 CustomIndicatorsCount { get; set; }
        public virtual Int32 CriticalIndicatorsCount { get; set; }
        public virtual Visibility IsTreeListScrollVisible { get; set; }
        public virtual Visibility IsDataScrollVisible { get; set; }
        public virtual BaseObject CurrentNode { get; set; }
        public virtual bool AllIndicatorsSelected { get; set; }
        public virtual bool AllCriticalIndicatorsSelected { get; set; }

        /// <summary>
        /// Goes through ViewModelSource so the generated POCO subclass is used, with the concrete
        /// helper passed to the protected constructor.
        /// </summary>
        public static IndicatorsSelectionViewModel Create() { return ViewModelSource.Create<IndicatorsSelectionViewModel>(() => new IndicatorsSelectionViewModel(new IndicatorSelectionVMHelper())); }

        protected IndicatorsSelectionViewModel(IIndicatorSelectionVMHelper vmHelper) : base(PageType.IndicatorsSelection)
        {
            helper = vmHelper;
            // Leaving the page triggers saving the selection and setting up results; see
            // OnNavigatedAway.
            ModuleManager.DefaultManager.GetEvents(this).NavigatedAway += OnNavigatedAway;
        }

        #region Methods

        public void RunTests()
        {
            // When permissions are missing, a message box is shown and the page stays where it is.
            if (ExistMissingPermissions())
            {
                return;
            }

            GoToNextPage();
        }

        /// <summary>
        /// TotalSelectedIndicatorsCount is refreshed only in UpdateIndicatorsList, so this follows
        /// the value from the last rebuild.
        /// </summary>
        public bool CanRunTests() { return TotalSelectedIndicatorsCount > 0; }

        public void Back() { GoToPrevPage(); }

        public bool CanBack() { return true; }

        public void IndicatorSelectionTreeList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;

            if (scrollViewer != null)
            {
                IsTreeListScrollVisible = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
        }

        public void IndicatorSelectionScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;

            // ScrollChanged bubbles, so events from other viewers in the page arrive here too;
            // only the one named DetailsScrollViewer is handled.
            if (scrollViewer != null && scrollViewer.Name == "DetailsScrollViewer")
            {
                // An extent of 300 is below 346, so the bar and the IsDataScrollVisible flag are
                // both hidden; 400 switches the viewer back to Auto.
                if (e.ExtentHeight < maxTextLengthWithoutScroll)
                {
                    IsDataScrollVisible = Visibility.Collapsed;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                    return;
                }

                // The computed visibility is read before VerticalScrollBarVisibility is set back
                // to Auto, so it reflects the layout at the time of the event.
                IsDataScrollVisible = scrollViewer.ComputedVerticalScrollBarVisibility;
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        // Due to caching, we need to update the selection just before both leaving this page and filtering
        public void UpdateSelection()
        {
            // The helper walks IndicatorsTree as it is now; OnNavigatedAway calls this only when
            // moving on to the next page.
            ConfigurationService.UpdateSelection(helper.GetSelectedIndicatorUUIDs(IndicatorsTree));
        }

        public void UpdateFilteredSelection()
        {
            ConfigurationService.UpdateFilteredSelection(helper.GetFilteredIndicatorsSelection(IndicatorsTree));
        }

        public bool ExistMissingPermissions()
        {
            // Permissions are gathered from the tree's selected indicators and checked against the
            // connection.
            var selectedPermissions = helper.GetSelectedIndicatorPermissions(IndicatorsTree);

            var missingPermissions = ConnectionService.GetMissingPermissions(selectedPermissions);

            if (missingPermissions.Count > 0)
            {
                // With missing permissions A and B the text becomes "  • A\n  • B", one bulleted
                // line each.
                var missingPermissionsToDisplay = string.Format("  • {0}", string.Join("\n  • ", missingPermissions));
                var errorMessage = $"The following Azure AD application permissions were not granted:\n{missingPermissionsToDisplay}";

                // Invoke runs the block on the UI thread and returns once it finishes, then true
                // is reported.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Both handlers are attached per box and each detaches both, so whichever
                    // event comes first ends the subscription and repeated calls don't stack
                    // handlers.
                    MessageBoxService.MessageBoxClosed += MessageBoxService_MessageBoxClosed;
                    MessageBoxService.MessageBoxButtonClicked += MessageBoxService_CustomButtonClicked;

                    MessageBoxService.UpdateShow(errorMessage, "INSUFFICIENT PERMISSIONS", Controls.MessageBoxCommon.Buttons.OK, Controls.MessageBoxCommon.MessageBoxType.Failed);

                }));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each sum runs over every category's Indicators in the current tree; a null tree throws,
        /// so these need BuildTree to have run first.
        /// </summary>
        public int GetSelectedIndicatorsCount() { return IndicatorsTree.Sum(x => x.Indicators.Count(i => i.IsChecked == true)); }
        public int GetTotalIndicatorsCount() { return IndicatorsTree.Sum(x => x.Indicators.ToList().Count); }
        public int GetCustomIndicatorsCount() { return IndicatorsTree.Sum(x => x.Indicators.Count(i => i.CustomIndicator == true)); }
        public int GetCriticalIndicatorsCount() { return IndicatorsTree.Sum(x => x.Indicators.Count(i => i.Severity == Severity.Critical)); }

        /// <summary>
        /// Counts checked indicators and checked categories together: a checked category whose
        /// three indicators are all checked adds 4.
        /// </summary>
        public override int GetSelectedNodesCount()
        {
            int selectedNodesCount = 0;

            foreach (CategoryObject category in IndicatorsTree)
            {
                selectedNodesCount += category.Indicators.ToList().FindAll(i => i.IsChecked == true).Count();
            }

            selectedNodesCount += IndicatorsTree.ToList().FindAll(n => n.IsChecked == true).Count();

            return selectedNodesCount;
        }

        public void FilterTreeNodesBySearch(string searchedSubstring)
        {
            // The store returns matching categories and indicators; only the tree, the select-all
            // state and CurrentNode change here, the count properties are not recomputed.
            ConfigurationService.GetStore().SearchTextInCategoriesAndIndicators(searchedSubstring, out List<Indicator> indicatorList, out List<Category> categoryList);
            BuildTree(categoryList, indicatorList);
        }

        public List<Indicator> FilterOutCustomIndicators(List<Indicator> indicatorList)
        {
            // Keeps every non-custom indicator; the method below keeps the opposite set.
            return indicatorList.Where(i => i.CustomIndicator == false).ToList();
        }

        public List<Indicator> FilterOutSolbetecIndicators(List<Indicator> indicatorList)
        {
            return indicatorList.Where(i => i.CustomIndicator == true).ToList();
        }

        public void FilterItemAll()
        {
            // Saves the checks of the tree that is about to be replaced.
            UpdateFilteredSelection();
            var store = ConfigurationService.GetStore();
            var indicatorList = store.GetIndicators();
            // Custom indicators stay out when opt-in is not allowed, as in Initialize.
            if (!ConfigurationService.IsOptInAllowed)
            {
                indicatorList = FilterOutCustomIndicators(indicatorList);
            }
            // An empty list leaves the current tree and counts as they are.
            if (indicatorList.Count > 0)
            {
                UpdateIndicatorsList(store, indicatorList);
            }
        }
        public bool CanFilterItemAll()
        {
            return true;
        }

        public bool CanFilterItemSolbetec()
        {
            return true;
        }
        public void FilterItemSolbetec()
        {
            UpdateFilteredSelection();
            var store = ConfigurationService.GetStore();
            var indicatorList = store.GetIndicators();
            indicatorList = FilterOutCustomIndicators(indicatorList);
            if (indicatorList.Count > 0)
            {
                UpdateIndicatorsList(store, indicatorList);
            }
        }

        public bool CanFilterItemCustom()
        {
            return true;
        }
        public void FilterItemCustom()
        {
            UpdateFilteredSelection();
            var store = ConfigurationService.GetStore();
            var indicatorList = store.GetIndicators();
            indicatorList = FilterOutSolbetecIndicators(indicatorList);
            // Only custom indicators remain at this point, so when opt-in is not allowed this
            // removes all of them, the list is empty and the tree stays unchanged.
            if (!ConfigurationService.IsOptInAllowed)
            {
                indicatorList = FilterOutCustomIndicators(indicatorList);
            }
            if (indicatorList.Count > 0)
            {
                UpdateIndicatorsList(store, indicatorList);
            }
        }

        public void SelectAllIndicators()
        {
            var indicatorsStore = ConfigurationService.GetStore();
            // Only the indicators the tree shows, so the filter in effect stays and custom
            // indicators that Initialize removed stay out.
            UpdateIndicatorsSelection(indicatorsStore, GetShownIndicators(indicatorsStore));
        }

        /// <summary>
        /// For the "Select all" check box: ticked, it selects all indicators; cleared, it clears the
        /// indicators the tree shows.
        /// </summary>
        public void SelectAll()
        {
            // Any value other than true takes the clearing path.
            if (AllSelectedCheckbox == true)
            {
                SelectAllIndicators();
                return;
            }

            var indicatorsStore = ConfigurationService.GetStore();
            var indicatorList = GetShownIndicators(indicatorsStore);
            // Selected is set on the returned Indicator objects, and that same list is what the
            // tree is rebuilt from, so the rebuilt tree shows them unchecked.
            indicatorList.ForEach(i => i.Selected = false);
            UpdateIndicatorsList(indicatorsStore, indicatorList);
        }

        public void SelectCriticalIndicators()
        {
            var indicatorsStore = ConfigurationService.GetStore();
            // Among the shown indicators, critical ones become selected and all others deselected.
            UpdateIndicatorsSelection(indicatorsStore, GetShownIndicators(indicatorsStore), Severity.Critical);
        }

        /// <summary>
        /// Uses the current tree, so the command is disabled when the shown indicators contain no
        /// critical one.
        /// </summary>
        public bool CanSelectCriticalIndicators() { return GetCriticalIndicatorsCount() > 0; }

        #endregion

        protected override void Initialize()
        {
            IndicatorsTree = null;
            CurrentNode = null;

            var indicatorsStore = new StoreFactory(ConfigurationService.GetConfiguration()).GetStore(ConnectionService.GetConfiguredAdType());
            // Later filter, select and navigation code gets the store through
            // ConfigurationService.GetStore, so it must be registered before those run.
            ConfigurationService.SetStore(indicatorsStore);

            var indicatorList = indicatorsStore.GetIndicators();
            if (!ConfigurationService.IsOptInAllowed)
            {
                indicatorList = FilterOutCustomIndicators(indicatorList);
            }

            UpdateIndicatorsList(indicatorsStore, indicatorList);
            // Custom and critical counts are set only here, from the initial tree; filters,
            // searches and selections leave them as they are.
            CustomIndicatorsCount = GetCustomIndicatorsCount();
            CriticalIndicatorsCount = GetCriticalIndicatorsCount();

            if (ConfigurationService.IsCustomIndicatorsFeatureIncluded)
            {
                // The faulty-scripts message is checked only when custom indicators are part of
                // the feature set.
                CheckForFaultyFieldsError();
            }
        }

        private void CheckForFaultyFieldsError() 
        {
            if (!string.IsNullOrEmpty(ConfigurationService.FaultyFieldsError))
            {
                // Shows a dialog listing the scripts held in FaultyFieldsError and waits for the
                // answer.
                var result = MessageBoxService.ShowDialog("The following scripts do not meet the required structure to work with PK:", "UNABLE TO LOAD SCRIPTS", Buttons.Continue, MessageBoxType.CustomLoaderFailed, ConfigurationService.FaultyFieldsError);

                // Either answer is only logged; the dialog is closed afterwards in both cases.
                if (result != CustomMessageResult.Continue)
                {
                    Logger.TraceDebug("Scripts with faulty fields exist. User chose to exit");
                }
                else
                {
                    Logger.TraceDebug("Scripts with faulty fields exist. User chose to continue");
                }

                MessageBoxService.CloseDialog();
            }
        }

        private void UpdateIndicatorsList(IIndicatorsStore indicatorsStore, List<Indicator> indicatorList)
        {
            // Categories come whole from the store; only the indicator list differs between
            // callers.
            var categoryList = indicatorsStore.GetCategories();

            BuildTree(categoryList, indicatorList);
            TotalSelectedIndicatorsCount = GetSelectedIndicatorsCount();
            TotalIndicatorsCount = GetTotalIndicatorsCount();
            // Both flags compare counts only: 10 shown and 10 selected makes AllIndicatorsSelected
            // true, and 4 critical with 4 selected makes AllCriticalIndicatorsSelected true.
            AllIndicatorsSelected = TotalIndicatorsCount == TotalSelectedIndicatorsCount;
            AllCriticalIndicatorsSelected = GetCriticalIndicatorsCount() == TotalSelectedIndicatorsCount;
        }

        private void MessageBoxService_CustomButtonClicked(object sender, EventArgs e)
        {
            // Detaching both first keeps these handlers from running again for a later box.
            MessageBoxService.MessageBoxClosed -= MessageBoxService_MessageBoxClosed;
            MessageBoxService.MessageBoxButtonClicked -= MessageBoxService_CustomButtonClicked;

            var res = MessageBoxService.GetShowResult();

            // Only an OK result closes the dialog here.
            if (res == CustomMessageResult.OK)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBoxService.CloseDialog();
                }));
            }
        }

        private void MessageBoxService_MessageBoxClosed(object sender, EventArgs e)
        {
            // Closing without a button click detaches both handlers the same way.
            MessageBoxService.MessageBoxClosed -= MessageBoxService_MessageBoxClosed;
            MessageBoxService.MessageBoxButtonClicked -= MessageBoxService_CustomButtonClicked;
        }

        private void OnNavigatedAway(object sender, NavigationEventArgs e)
        {
            // Only moving forward to the next module saves state; going back leaves the selection
            // and results untouched.
            if (e.NewViewModelKey == GetNextModuleKey())
            {
                UpdateSelection();

                // Falls back to the first category, or stays null when the tree is empty.
                if (CurrentNode == null)
                {
                    CurrentNode = IndicatorsTree.FirstOrDefault();
                }

                // The cast requires the registered store to be a Store; its IndicatorsConfig seeds
                // a new factory for ResultsService.
                var indicatorsStoreFactory = new StoreFactory(((Store) ConfigurationService.GetStore()).IndicatorsConfig);
                ResultsService.Initialize(indicatorsStoreFactory);
            }
        }

        private void BuildTree(List<Category> categories, List<Indicator> indicators)
        {
            IndicatorsTree = helper.BuildTestSelectionTree(categories, indicators);

            // Stays null when no category is checked; otherwise counts the categories whose
            // IsChecked is true, so 2 checked of 5 passes (2, 5).
            int? nestedWeight = null;

            foreach (CategoryObject category in IndicatorsTree)
            {
                if (category.IsChecked == true)
                {
                    nestedWeight = (nestedWeight ?? 0) + 1;
                }
            }

            AllSelectedCheckbox = NestedCheckboxUtil.GetNestedCheckboxValue(nestedWeight, IndicatorsTree.Count());
            // Each rebuild moves the current node to the first category, or to null for an empty
            // tree.
            CurrentNode = IndicatorsTree.FirstOrDefault();
        }

        /// <summary>
        /// The store's indicators that the tree shows.
        /// </summary>
        private List<Indicator> GetShownIndicators(IIndicatorsStore indicatorsStore)
        {
            // If the tree shows UUIDs A and B and the store holds A, B and C, only A and B come
            // back.
            var shownUUIDs = IndicatorsTree.SelectMany(c => c.Indicators).Select(i => i.UUID).ToList();
            return indicatorsStore.GetIndicators().FindAll(i => shownUUIDs.Contains(i.UUID));
        }

        private void UpdateIndicatorsSelection(IIndicatorsStore indicatorsStore, List<Indicator> indicatorList, Severity? severity = null)
        {
            foreach (var indicator in indicatorList)
            {
                // With severity null every indicator becomes selected; with Critical, each
                // critical indicator becomes selected and each other one deselected.
                indicator.Selected = severity == null || indicator.Severity == severity;
            }

            UpdateIndicatorsList(indicatorsStore, indicatorList);
        }
    }
}
