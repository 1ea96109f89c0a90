/*
 * Drives the shared footer buttons from whichever page is active in the Content region. On each
 * navigation it unloads the footer service if a previous page existed. It then sets Next, Back,
 * Finish and Run Tests visibility from the navigation interfaces the new page implements. Commands
 * forward to that page, and each Can method checks its visibility flag first, so a page lacking
 * the interface is never cast there.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Controls;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public class FooterViewModel
    {
        private PageViewModel selectedVm;

        /// <summary>
        /// Returns null here; the DevExpress POCO subclass overrides it to resolve
        /// IFooterControlService, searching local services first.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferLocal)]
        protected virtual IFooterControlService FooterService { get { return null; } } 

        public FooterViewModel()
        {
            ModuleManager.DefaultManager
                .GetEvents(Regions.Content)
                .Navigation += FooterViewModel_Navigation;
        }

        public virtual PageViewModel SelectedViewModel
        {
            get
            {
                return selectedVm;
            }
            set
            {
                selectedVm = value;
                // A null page hides every button.
                if (value != null)
                {
                    // A page can implement several of these interfaces, so several buttons may
                    // show at once.
                    NextVisible = selectedVm is INavigationSupportNext;
                    BackVisible = selectedVm is INavigationSupportPrevious;
                    FinishVisible = selectedVm is INavigationSupportFinish;
                    RunTestsVisible = selectedVm is INavigationSupportRunTests;
                }
                else
                {
                    NextVisible = BackVisible = FinishVisible = RunTestsVisible = false;
                }
            }
        }

        public virtual bool NextVisible { get; set; }

        public virtual bool RunTestsVisible { get; set; }

        public virtual bool BackVisible { get; set; }

        public virtual bool FinishVisible { get; set; }

        /// <summary>
        /// These commands cast without checking and depend on the matching Can method having
        /// disabled the button for pages without the interface.
        /// </summary>
        public void Next()
        {
            ((INavigationSupportNext)SelectedViewModel).Next();
        }
        public bool CanNext()
        {
            return NextVisible && ((INavigationSupportNext)SelectedViewModel).CanNext();
        }

        public void RunTests()
        {
            ((INavigationSupportRunTests)SelectedViewModel).RunTests();
        }

        public bool CanRunTests()
        {
            return RunTestsVisible && ((INavigationSupportRunTests)SelectedViewModel).CanRunTests();
        }

        public void Back()
        {
            ((INavigationSupportPrevious)SelectedViewModel).Back();
        }

        public bool CanBack()
        {
            return BackVisible && ((INavigationSupportPrevious)SelectedViewModel).CanBack();
        }

        public void Finish()
        {
            ((INavigationSupportFinish)SelectedViewModel).Finish();
        }

        public bool CanFinish()
        {
            return FinishVisible && ((INavigationSupportFinish)SelectedViewModel).CanFinish();
        }

        private void FooterViewModel_Navigation(object sender, NavigationEventArgs e)
        {
            // The first navigation has no old page, so Unload runs only on later page changes,
            // before the new page's buttons are set.
            if (e.OldViewModel != null)
            {
                FooterService.Unload();
            }

            SelectedViewModel = (PageViewModel)e.NewViewModel;
        }
    }
}
