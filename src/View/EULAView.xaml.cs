using System.Windows.Controls;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The licence page; its DataContext is the EULAViewModel.
    /// </summary>
    public partial class EULAView : UserControl
    {
        public EULAView()
        {
            InitializeComponent();
        }
    }
}
