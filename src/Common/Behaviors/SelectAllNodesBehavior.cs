/*
 * Keeps a page's select-all checkbox and selection counts in line with the check boxes of a tree
 * list. When a node's check state changes, the handler first refreshes the selected-indicator or
 * selected-domain count on the view model. It then recomputes the select-all value from the
 * visible items. The same recomputation runs on every PropertyChanged of the control. The
 * control's DataContext must be a PageViewModel, and the counts are updated only for an
 * IndicatorsSelectionViewModel or a TopologyViewModel.
 */
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class SelectAllNodesBehavior : Behavior<TreeListControl>
    {
        private TreeListControl TreeListControl => AssociatedObject;
        
        protected override void OnAttached()
        {
            base.OnAttached();
            TreeListControl.PropertyChanged += TreeListControl_PropertyChanged;
            TreeListControl.View.NodeCheckStateChanged += TreeListView_NodeCheckStateChanged;

        }

        protected override void OnDetaching()
        {
            TreeListControl.PropertyChanged -= TreeListControl_PropertyChanged;
            TreeListControl.View.NodeCheckStateChanged -= TreeListView_NodeCheckStateChanged;
            base.OnDetaching();
        }

        private void TreeListControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var treeListControl = (TreeListControl)sender;
            var dataContextTreeListControl = treeListControl.DataContext;
            // A null DataContext is skipped; any other DataContext is cast to PageViewModel before
            // the select-all value is written.
            if (dataContextTreeListControl != null)
            {
                var treeListControlViewModel = (PageViewModel)TreeListControl.DataContext;
                treeListControlViewModel.AllSelectedCheckbox=GetSelectAllCheckBoxValue(dataContextTreeListControl);
            }
        }

        private void TreeListView_NodeCheckStateChanged(object sender, TreeListNodeEventArgs e)
        {
            var dataContextTreeListView = ((TreeListView) sender).DataContext;
            // Counts are read from the view's DataContext and written to the control's
            // DataContext.
            if (dataContextTreeListView is IndicatorsSelectionViewModel)
            {
                var viewModel = dataContextTreeListView as IndicatorsSelectionViewModel;
                var dataContext = (IndicatorsSelectionViewModel)TreeListControl.DataContext;
                dataContext.TotalSelectedIndicatorsCount = viewModel.GetSelectedIndicatorsCount();
                // AllIndicatorsSelected is true only when every indicator is checked, for example
                // 12 of 12 but not 11 of 12.
                dataContext.AllIndicatorsSelected = dataContext.TotalIndicatorsCount == dataContext.TotalSelectedIndicatorsCount;
            }
            else if (dataContextTreeListView is TopologyViewModel)
            {
                var dataContext = (TopologyViewModel)TreeListControl.DataContext;
                var viewModel = dataContextTreeListView as TopologyViewModel;
                dataContext.TotalSelectedDomainsCount = viewModel.GetSelectedNodesCount();
            }
            
            var treeListControlViewModel = (PageViewModel)TreeListControl.DataContext;
            // The select-all value is refreshed after the counts for either view-model kind, and
            // also when the context matches neither.
            treeListControlViewModel.AllSelectedCheckbox = GetSelectAllCheckBoxValue(dataContextTreeListView);
            // Handled is left false, so this behavior does not mark the event as handled.
            e.Handled = false;
        }


        /// <summary>
        /// Only VisibleItems are counted, so a search or filter changes what select-all reflects.
        /// Indicator items count as checked when IsChecked == true, and domain items when IsChecked
        /// is set. For any other context both counts stay 0. The two counts are passed to
        /// NestedCheckboxUtil, and its bool? result becomes the checkbox value.
        /// </summary>
        private bool? GetSelectAllCheckBoxValue(object dataContext)
        {
            var visibleCount = 0;
            var CheckNodesCount = 0;
            switch (dataContext)
            {
                case IndicatorsSelectionViewModel _:
                {
                    var visibleNodes =TreeListControl.VisibleItems.Cast<IndicatorsSelectionViewModel.BaseObject>().ToList();
                    visibleCount = visibleNodes.Count;
                    CheckNodesCount = visibleNodes.FindAll(i => i.IsChecked == true).Count();
                    break;
                }
                case TopologyViewModel _:
                {
                    var visibleNodes =TreeListControl.VisibleItems.Cast<TopologyViewModel.DomainNode>().ToList();
                    visibleCount = visibleNodes.Count;
                    CheckNodesCount = visibleNodes.FindAll(i => i.IsChecked).Count();
                    break;
                }
            }

            return NestedCheckboxUtil.GetNestedCheckboxValue(CheckNodesCount, visibleCount);
        }
    }
}
