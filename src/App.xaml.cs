using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Costura;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ModuleInjection;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.View;
using SecurityAssessmentTool.ViewModel;
using Solbetec;

namespace SecurityAssessmentTool
{
    public partial class App : Application
    {
        // Held for the whole run: the instance it creates owns the single-instance mutex.
        private readonly SingleInstanceService singleInstance = new SingleInstanceService();

        /// <summary>
        /// The services go into ServiceContainer.Default, where the view models' service properties find them,
        /// also inside their constructors; the pages are registered before the window is built, so the top bar
        /// counts its steps, and the footer and menu listen before the first page opens.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AssemblyLoader.Attach();
            MessageBoxServiceCustom messageBox = new MessageBoxServiceCustom();
            if (!singleInstance.IsSingleRunningInstance())
            {
                messageBox.ShowDialog(singleInstance.ErrorMessage, singleInstance.ErrorHeader, MessageBoxType.Error);
                Shutdown();
                return;
            }

            ConfigurationService configuration = new ConfigurationService();
            EditionService edition = new EditionService();
            AttackWindowService attackWindow = new AttackWindowService();
            ConnectionService connection = new ConnectionService();
            HTMLSATFinalReportWriterService reportWriter = new HTMLSATFinalReportWriterService();
            foreach (object service in new object[] { configuration, edition, attackWindow, connection, new ResultsService(), reportWriter, messageBox, new FooterControlService() })
            {
                ServiceContainer.Default.RegisterService(service);
            }

            try
            {
                Bootstrapper.InitializeServices(configuration, edition, attackWindow, connection);
            }
            catch (Exception exception)
            {
                // An edition the licence names but the program does not know ends here too.
                Logger.TraceError(exception);
                messageBox.ShowDialog(exception.Message, "Error", MessageBoxType.Error);
                Shutdown();
                return;
            }

            Task.Run(reportWriter.PreInit);
            ModuleManager manager = ModuleManager.DefaultManager;
            manager.Register(Regions.Content, new Module(Modules.EULA, EULAViewModel.Create, typeof(EULAView)));
            manager.Register(Regions.Content, new Module(Modules.OptIn, OptInViewModel.Create, typeof(OptInView)));
            manager.Register(Regions.Content, new Module(Modules.Topology, TopologyViewModel.Create, typeof(TopologyView)));
            manager.Register(Regions.Content, new Module(Modules.AttackWindow, AttackWindowViewModel.Create, typeof(AttackWindowView)));
            manager.Register(Regions.Content, new Module(Modules.TestsSelection, IndicatorsSelectionViewModel.Create, typeof(IndicatorsSelectionView)));
            manager.Register(Regions.Content, new Module(Modules.TestProgress, IndicatorsProgressViewModel.Create, typeof(IndicatorsProgressView)));
            manager.Register(Regions.Content, new Module(Modules.AssessmentReport, AssessmentReportViewModel.Create, typeof(AssessmentReportView)));
            Bootstrapper.InjectSteps(Bootstrapper.Steps(configuration, edition.Edition));

            MainWindow = new MainWindow();
            MainWindow.Show();
            edition.SendEditionName();
            manager.Navigate(Regions.NavigationTop, Modules.EULA);
        }
    }

    /// <summary>
    /// The start-up steps that need no window, so they also run where WPF is absent.
    /// </summary>
    public static class Bootstrapper
    {
        private static readonly string[] Captions = { "EULA", "Opt-In", "Topology", "Attack Window", "Indicators", "Progress", "Assessment Report" };

        /// <summary>
        /// In the order the pages need them: every page's constructor reads the configuration's custom
        /// indicators flag and unsigned scripts, navigation the edition, the attack window page its days.
        /// </summary>
        public static void InitializeServices(ConfigurationService configuration, EditionService edition, AttackWindowService attackWindow, ConnectionService connection)
        {
            configuration.Initialize(SATLicense.Load(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.FolderName, "License.json")), new PackageVersion(SATCommonMethods.GetVersionVersion()));
            configuration.LoadIndicators();
            configuration.InitStore();
            edition.Initialize(configuration.GetLicenseEdition());
            attackWindow.Initialize(configuration.GetSettings());
            if (configuration.IsAzureCredentialsFileAllowed)
            {
                connection.ReadTenantDataIfExists();
            }
        }

        /// <summary>
        /// The pages navigation can reach (PageTypeNavigationUtil): OptIn only with unsigned custom indicators,
        /// as PageViewModel counts them, AttackWindow only in editions that show it.
        /// </summary>
        public static IEnumerable<PageType> Steps(IConfigurationService configuration, Edition edition)
        {
            bool customIndicators = configuration.IsCustomIndicatorsFeatureIncluded && configuration.UnsignedScriptsNames.Count > 0;
            return Enum.GetValues<PageType>().Where(page => (page != PageType.OptIn || customIndicators) && (page != PageType.AttackWindow || edition.ShowAttackWindow));
        }

        /// <summary>
        /// Puts a top bar step under each page's key; navigating the top bar opens the page in Content and
        /// marks its step as the selected one.
        /// </summary>
        public static void InjectSteps(IEnumerable<PageType> steps)
        {
            ModuleManager manager = ModuleManager.DefaultManager;
            foreach (PageType page in steps)
            {
                manager.Register(Regions.NavigationTop, new Module(page.ToString(), () => TopBarViewModel.Create(Captions[(int)page]), null));
                manager.Inject(Regions.NavigationTop, page.ToString());
            }

            manager.GetEvents(Regions.NavigationTop).Navigation += (sender, e) =>
            {
                if (e.OldViewModel != null)
                {
                    ((TopBarViewModel)e.OldViewModel).Selected = false;
                }

                ((TopBarViewModel)e.NewViewModel).Selected = true;
                manager.InjectOrNavigate(Regions.Content, e.NewViewModelKey);
            };
        }
    }
}
