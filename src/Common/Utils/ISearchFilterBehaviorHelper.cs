/*
 * Contract for deciding which DevExpress tree-list nodes a search filter keeps visible: it gathers
 * nodes from a node collection, tests parent and child nodes against a SearchFilterEvaluator, and
 * matches single values against an expression evaluator.
 */
using DevExpress.Xpf.Grid;
using SecurityAssessmentTool.Common.Behaviors;
using System.Collections.Generic;
using System.Windows;

namespace SecurityAssessmentTool.Common.Utils
{
    public interface ISearchFilterBehaviorHelper
    {
        List<TreeListNode> InitNodesList(TreeListNodeCollection treeNodes, SearchFilterEvaluator evaluator);

        /// <summary>
        /// Unlike the child check, this also receives the node list that InitNodesList returns.
        /// </summary>
        bool IsParentNodeVisible(TreeListNode node, SearchFilterEvaluator evaluator, List<TreeListNode> selectedNodes);

        bool IsChildNodeVisible(TreeListNode node, SearchFilterEvaluator evaluator);

        bool MatchExpression(object value, DevExpress.Data.Filtering.Helpers.ExpressionEvaluator expression);
    }
}
