/*
 * Chooses the data template for a report category: a category that is both selected and included
 * in the calculation gets the score template, and any other gets the empty one.
 */
using SecurityAssessmentTool.Model;
using System.Windows;
using System.Windows.Controls;

namespace SecurityAssessmentTool.Common
{
    public class CategoryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EmptyCategoryTemplate { get; set; }
        public DataTemplate ScoreCategoryTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item casts to null and falls through to the empty template, while an item of
            // another type throws InvalidCastException here.
            ReportCategory category = (ReportCategory)item;
            if (category != null && category.Selected && category.IncludeInCalc)
            {
                return ScoreCategoryTemplate;
            }
            return EmptyCategoryTemplate;
        }
    }
}
