using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool
{
    /// <summary>
    /// The top bar, the current page (region Content), the footer and the additional information menu.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.Create();
            Footer.DataContext = ViewModelSource.Create(() => new FooterViewModel());
            Menu.DataContext = ViewModelSource.Create(() => new AdditionalInformationMenuViewModel());
            Messenger.Default.Register<Message>(this, message =>
            {
                if (message.Action == MessageAction.AddEditionToTitle)
                {
                    Title += " - " + message.Args;
                }
            });
        }

        /// <summary>
        /// While indicators run, the progress page asks whether to abort them and may keep the window open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (ModuleManager.DefaultManager.GetRegion(Regions.Content).SelectedViewModel is IndicatorsProgressViewModel progress)
            {
                e.Cancel = progress.AvoidWindowClosing();
            }

            base.OnClosing(e);
        }
    }
}
