using System.Windows.Controls;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The assessment report page; its DataContext is the AssessmentReportViewModel, whose reports are
    /// written when the page has loaded.
    /// </summary>
    public partial class AssessmentReportView : UserControl
    {
        public AssessmentReportView()
        {
            InitializeComponent();
        }
    }
}
