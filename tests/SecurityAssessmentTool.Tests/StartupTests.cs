/*
 * Checks the app's startup wiring: which steps the bootstrapper puts in the top bar for a given
 * configuration and edition, how top-bar navigation drives the content region and each item's
 * selected flag, which footer actions the shown page allows, and how the single-instance check
 * behaves while two instances are alive. The navigation test works through the static default
 * module manager and the static bootstrapper, so it acts on shared state rather than on fresh
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Resources;
using SecurityAssessmentTool.ViewModel;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// The two cases span both extremes: with the unsigned-script list emptied and the
        /// community edition, OptIn and AttackWindow both drop out; with the list kept and the
        /// post-breach edition, OptIn comes right after EULA and AttackWindow right after Topology.
        /// </summary>
        [Theory]
        [InlineData(false, false, "EULA Topology IndicatorsSelection IndicatorsProgress AssessmentReport")]
        [InlineData(true, true, "EULA OptIn Topology AttackWindow IndicatorsSelection IndicatorsProgress AssessmentReport")]
        public void TheTopBarHasOptInOnlyForUnsignedIndicatorsAndAttackWindowOnlyInEditionsThatShowIt(bool unsignedIndicators, bool postBreach, string steps)
        {
            ConfigurationService configuration = new ConfigurationService();
            Bootstrapper.InitializeServices(configuration, new EditionService(), new AttackWindowService(), new ConnectionService());
            // The list is emptied after InitializeServices and before Steps reads it; the second
            // case expects OptIn without adding names, so the default configuration's list is
            // expected to hold some.
            if (!unsignedIndicators)
            {
                configuration.UnsignedScriptsNames.Clear();
            }

            Assert.Equal(steps, string.Join(" ", Bootstrapper.Steps(configuration, postBreach ? new PostBreachEdition() : new CommunityEdition())));
        }

        [Fact]
        public void TopBarNavigationOpensThePageInContentAndMarksOnlyItsStep()
        {
            ModuleManager manager = ModuleManager.DefaultManager;
            // The content modules only need their keys, since the test checks which key the
            // content region selects, so their factories return plain objects.
            manager.Register(Regions.Content, new Module(Modules.EULA, () => new object(), null));
            manager.Register(Regions.Content, new Module(Modules.Topology, () => new object(), null));
            // Only two page types are injected, so navigation has exactly one other top-bar item
            // to move to.
            Bootstrapper.InjectSteps(new[] { PageType.EULA, PageType.Topology });

            manager.Navigate(Regions.NavigationTop, Modules.EULA);
            // The EULA item is kept before moving on, so its Selected flag can be checked after
            // another item has taken the selection.
            TopBarViewModel eula = (TopBarViewModel)manager.GetRegion(Regions.NavigationTop).SelectedViewModel;
            manager.Navigate(Regions.NavigationTop, Modules.Topology);

            Assert.Equal(Modules.Topology, manager.GetRegion(Regions.Content).SelectedKey);
            Assert.Equal(("EULA", false), (eula.Caption, eula.Selected));
            Assert.True(((TopBarViewModel)manager.GetRegion(Regions.NavigationTop).SelectedViewModel).Selected);
        }

        [Fact]
        public void TheFooterFollowsTheShownPageAndTheOptInPageNotifiesItsChoices()
        {
            FooterViewModel footer = ViewModelSource.Create(() => new FooterViewModel());

            OptInViewModel optIn = OptInViewModel.Create();
            footer.SelectedViewModel = optIn;
            // On the opt-in page only Next and Back are allowed; running tests and finishing stay
            // off.
            Assert.Equal((true, true, false, false), (footer.CanNext(), footer.CanBack(), footer.CanRunTests(), footer.CanFinish()));
            // The page's check boxes are bound to its choices by name.
            List<string> changed = new List<string>();
            ((INotifyPropertyChanged)optIn).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            (optIn.BuiltInChecked, optIn.OptInChecked) = (true, true);
            // The tuple assignment sets BuiltInChecked before OptInChecked, so exactly one event
            // per property arrives, in that order.
            Assert.Equal(new[] { "BuiltInChecked", "OptInChecked" }, changed);
            // With no page shown, every footer action is off.
            footer.SelectedViewModel = null;
            Assert.Equal((false, false, false, false), (footer.CanNext(), footer.CanBack(), footer.CanRunTests(), footer.CanFinish()));
        }

        [Fact]
        public void ASecondInstanceIsRefusedWhileTheFirstRunsAndAllowedOnceItHasEnded()
        {
            // The first instance holds its mutex on a thread of its own, which ends as the first app would.
            ManualResetEventSlim started = new ManualResetEventSlim(), end = new ManualResetEventSlim();
            // firstRuns is written on the worker thread and read only after started is set, so the
            // wait orders the read after the write.
            bool firstRuns = false;
            // The worker stays alive until end is set, keeping the first instance's hold in place
            // while the second instance is tried.
            Thread first = new Thread(() =>
            {
                firstRuns = new SingleInstanceService().IsSingleRunningInstance();
                started.Set();
                end.Wait();
            });
            first.Start();
            // The 30-second bound keeps the test from hanging if the thread never signals; both
            // the signal and a true first result are required.
            Assert.True(started.Wait(TimeSpan.FromSeconds(30)) && firstRuns);

            SingleInstanceService second = new SingleInstanceService();
            Assert.False(second.IsSingleRunningInstance());
            // The refused instance exposes the header "Error" and the shared single-instance
            // message for its caller to show.
            Assert.Equal(("Error", UserMessages.SingleInstanceErrorMessage), (second.ErrorHeader, second.ErrorMessage));

            end.Set();
            // Joining waits for the first thread to exit, so the last check runs only after the
            // first instance has really ended and a fresh one is then allowed.
            first.Join();
            Assert.True(new SingleInstanceService().IsSingleRunningInstance());
        }
    }
}
