/*
 * Groups indicator results under their categories and merges two such groupings.
 * CreateCategoryIndicatorsDictionary looks up each indicator's category by ID and appends the
 * indicator to that category's list, skipping with a warning any indicator whose category cannot
 * be found. MergeCategoryIndicatorsDictionary appends every indicator of the second grouping into
 * the first.
 */
using System.Collections.Generic;
using OpenHtmlToPdf;
using SecurityAssessmentTool.ResultsStore;

namespace SecurityAssessmentTool.Helpers
{
    /// <summary>
    /// Provides various methods and utilities for generating reports.
    /// </summary>
    public class ReportGenerationHelper : IReportGenerationHelper
    {
        public Dictionary<ResCategory, List<ResIndicator>> CreateCategoryIndicatorsDictionary(
            Dictionary<int, ResCategory> categories, 
            List<ResIndicator> indicators)
        {
            var categoryIndicators = new Dictionary<ResCategory, List<ResIndicator>>();
            foreach (var indicator in indicators)
            {
                // TryGetValue leaves category null when the ID is absent, so this check covers
                // both a missing key and a key stored with a null value.
                categories.TryGetValue(indicator.CategoryID, out var category);
                if (category == null)
                {
                    Solbetec.Logger.TraceWarning(string.Format("category ID {0} not found for indicator UUID {1}", indicator.CategoryID, indicator.UUID));
                    continue;
                }

                // Keys are ResCategory objects, so indicators share a list only when their
                // categories compare equal as dictionary keys.
                if (categoryIndicators.ContainsKey(category))
                {
                    categoryIndicators[category].Add(indicator);
                }
                else
                {
                    categoryIndicators.Add(category, new List<ResIndicator> { indicator });
                }
            }

            return categoryIndicators;
        }

        public Dictionary<ResCategory, List<ResIndicator>> MergeCategoryIndicatorsDictionary(
            Dictionary<ResCategory, List<ResIndicator>> first,
            Dictionary<ResCategory, List<ResIndicator>> second)
        {
            // When one side is null the other is returned unchanged, which is null if both are
            // null.
            if (first == null)
            {
                return second;
            }

            if (second == null)
            {
                return first;
            }

            // merged is the same instance as first, so first is changed in place; second's
            // indicators go after any first already holds for that category.
            var merged = first;
            foreach (var item in second)
            {
                var category = item.Key;
                foreach (var indicator in item.Value)
                {
                    if (merged.ContainsKey(category))
                    {
                        merged[category].Add(indicator);
                    }
                    else
                    {
                        merged.Add(category, new List<ResIndicator> { indicator });
                    }
                }
            }

            return merged;
        }

    }
}
