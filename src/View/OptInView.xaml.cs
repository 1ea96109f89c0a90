using System.Windows.Controls;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The page that opts in to the unsigned indicators; its DataContext is the OptInViewModel.
    /// </summary>
    public partial class OptInView : UserControl
    {
        public OptInView()
        {
            InitializeComponent();
        }
    }
}
