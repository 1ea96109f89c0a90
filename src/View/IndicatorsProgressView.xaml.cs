using System.Windows.Controls;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The page that shows the indicators running; its DataContext is the IndicatorsProgressViewModel.
    /// </summary>
    public partial class IndicatorsProgressView : UserControl
    {
        public IndicatorsProgressView()
        {
            InitializeComponent();
        }
    }
}
