/*
 * Code-behind of the indicator selection page that passes the scroll events of the tree list and
 * of the scroll viewer to the view model.
 */
using System.Windows.Controls;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The page that selects the indicators to run; its DataContext is the IndicatorsSelectionViewModel.
    /// </summary>
    public partial class IndicatorsSelectionView : UserControl
    {
        public IndicatorsSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each source has its own view model method, and sender and arguments go on unchanged.
        /// </summary>
        private void IndicatorSelectionTreeList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ((IndicatorsSelectionViewModel)DataContext).IndicatorSelectionTreeList_ScrollChanged(sender, e);
        }

        private void IndicatorSelectionScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ((IndicatorsSelectionViewModel)DataContext).IndicatorSelectionScrollViewer_ScrollChanged(sender, e);
        }
    }
}
