/*
 * Two behaviors extend DevExpress search to nested data. SearchMasterDetailBehavior widens a
 * grid's substituted filter so that a master row also matches when any element of its Indicators
 * collection has a Name containing the search text. SearchFilterTreeListControlBehavior takes over
 * node filtering in a tree list. For each node it builds a SearchFilterEvaluator from the current
 * search and filter criteria and lets an ISearchFilterBehaviorHelper decide visibility, using a
 * parent-node list that is computed once per filter. Each FilterChanged clears that list and
 * points the IndicatorsSelectionViewModel's CurrentNode at the first visible node.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class SearchMasterDetailBehavior : Behavior<GridControl>
    {
        /// <summary>
        /// Properties checked on each Indicators element; adding another OperandProperty here
        /// extends the detail search to that property.
        /// </summary>
        private readonly List<OperandProperty> operands = new List<OperandProperty> { new OperandProperty("Name") };

        private GridControl GridControl => AssociatedObject;

        protected override void OnAttached()
        {
            base.OnAttached();
            GridControl.SubstituteFilter += GridControl_SubstituteFilter;
        }

        protected override void OnDetaching()
        {
            GridControl.SubstituteFilter -= GridControl_SubstituteFilter;
            base.OnDetaching();
        }

        private void GridControl_SubstituteFilter(object sender, DevExpress.Data.SubstituteFilterEventArgs e)
        {
            // Without search text, the grid keeps its own substituted filter unchanged.
            if (string.IsNullOrEmpty(AssociatedObject.View.SearchString)) return;

            // Or-joining keeps rows that fit the grid's own filter and adds rows that have a
            // matching indicator.
            e.Filter = new GroupOperator(GroupOperatorType.Or, e.Filter, GetDetailFilter(AssociatedObject.View.SearchString));
        }

        private AggregateOperand GetDetailFilter(string searchString)
        {
            var groupOperator = new GroupOperator(GroupOperatorType.Or);

            foreach (var operand in operands)
            {
                groupOperator.Operands.Add(new FunctionOperator(
                    FunctionOperatorType.Contains,
                    operand,
                    new OperandValue(searchString)));
            }

            // Exists is true when at least one Indicators element fits any of the Contains
            // conditions.
            return new AggregateOperand("Indicators", Aggregate.Exists, groupOperator);
        }
    }

    public class SearchFilterTreeListControlBehavior : Behavior<TreeListControl>
    {
        /// <summary>
        /// The parameterless constructor supplies the default helper; the other constructor accepts
        /// any ISearchFilterBehaviorHelper.
        /// </summary>
        public SearchFilterTreeListControlBehavior() : this(new SearchFilterBehaviorHelper()) { }
        
        /// <summary>
        /// Parent-node list returned by the helper for the current filter; it is emptied by
        /// CleanNodesList.
        /// </summary>
        private List<TreeListNode> nodesList = new List<TreeListNode>();
        /// <summary>
        /// True until the first node callback after a filter change has built nodesList.
        /// </summary>
        private bool isFirst = true;
        private ISearchFilterBehaviorHelper searchFilterBehaviorHelper;

        public SearchFilterTreeListControlBehavior(ISearchFilterBehaviorHelper helper)
        {
            searchFilterBehaviorHelper = helper;
        }
        
        private TreeListControl TreeListControl => AssociatedObject;
        
        protected override void OnAttached()
        {
            base.OnAttached();
            TreeListControl.View.CustomNodeFilter += OnCustomNodeFilter;
            TreeListControl.FilterChanged += TreeListControl_FilterChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TreeListControl.FilterChanged -= TreeListControl_FilterChanged;
            TreeListControl.View.CustomNodeFilter -= OnCustomNodeFilter;
        }

        private void TreeListControl_FilterChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            CleanNodesList();
        }

        private void OnCustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            // When neither search text nor a filter string is set, the view's default filtering is
            // left to run.
            if (string.IsNullOrEmpty(TreeListControl.View.SearchString) &&
                 string.IsNullOrEmpty(TreeListControl.FilterString)) return;

            var view = sender as TreeListView;
            var parentContent = e.Node.Content;
            // The child type comes from the first child of a node that has children, otherwise
            // from the node itself; the evaluator needs both types to build its expressions.
            var childContent = e.Node.HasChildren ? e.Node.Nodes[0].Content : e.Node.Content;

            var evaluator = new SearchFilterEvaluator(TreeListControl.View.SearchControl?.FilterCriteria, TreeListControl.FilterCriteria,
                    parentContent.GetType(), childContent.GetType());

            //Once per filter we need to calculate parent nodes visible
            if (isFirst)
            {
                // isFirst stays false until FilterChanged calls CleanNodesList, so every later
                // callback in the same pass reuses this list.
                nodesList = searchFilterBehaviorHelper.InitNodesList(view.Nodes, evaluator);
                isFirst = false;
            }
            
            if (e.Node.HasChildren)
            {
                // Tag holds whether the node's own content fits the search, or false when no
                // search is defined; it is set before the helper decides visibility.
                e.Node.Tag = evaluator.IsSearchDefined && evaluator.Search.Fit(e.Node.Content);
                e.Visible = searchFilterBehaviorHelper.IsParentNodeVisible(e.Node, evaluator, nodesList);
                // Handled is set in both branches so the view uses this visibility instead of its
                // own.
                e.Handled = true;
            }
            else
            {
                e.Visible = searchFilterBehaviorHelper.IsChildNodeVisible(e.Node, evaluator);
                e.Handled = true;
            }
        }

        private void CleanNodesList()
        {
            // Resetting isFirst makes the next node callback rebuild nodesList for the new
            // criteria.
            isFirst = true;
            nodesList.Clear();

            // CurrentNode becomes the content of the first visible node, or null when no node is
            // visible; other DataContext types are left alone.
            var dataContext = TreeListControl.DataContext as IndicatorsSelectionViewModel;
            if(dataContext!=null)
                dataContext.CurrentNode = (IndicatorsSelectionViewModel.BaseObject)TreeListControl.View.GetNodeByVisibleIndex(0)?.Content;
        }
    }
}
