/*
 * Compiles a tree list's search and filter criteria into expression evaluators that can be tested
 * against node content objects. The search is evaluated against the parent type's properties and
 * the filter against the child type's. When both are present, a third evaluator is built for
 * search And filter against the child type.
 */
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class SearchFilterEvaluator
    {
        public SearchFilterEvaluator(CriteriaOperator search, CriteriaOperator filter, Type parentType, Type childType)
        {
            // A null criterion marks that part as undefined and leaves its evaluator null, and
            // Combined stays null unless both are present.
            IsFilterDefined = !ReferenceEquals(filter, null);
            IsSearchDefined = !ReferenceEquals(search, null);
            Filter = IsFilterDefined ? InitEvaluationExpression(childType, filter) : null;
            Search = IsSearchDefined ? InitEvaluationExpression(parentType, search) : null;
            Combined = IsFilterDefined && IsSearchDefined ? InitEvaluationExpression(childType, CriteriaOperator.And(filter, search)) : null;
        }

        public virtual ExpressionEvaluator Search { get; private set; }
        public virtual ExpressionEvaluator Filter { get; private set; }
        public virtual ExpressionEvaluator Combined { get; private set; }

        public virtual bool IsFilterDefined { get; private set; }
        public virtual bool IsSearchDefined { get; private set; }

        /// <summary>
        /// The criterion is turned into text and every DxFts_ prefix is removed before parsing, so
        /// a name such as DxFts_Contains becomes Contains.
        /// </summary>
        public virtual ExpressionEvaluator InitEvaluationExpression(Type type, CriteriaOperator filter) =>
            new ExpressionEvaluator(TypeDescriptor.GetProperties(type), filter.ToString().Replace("DxFts_", string.Empty), false);
    }
}
