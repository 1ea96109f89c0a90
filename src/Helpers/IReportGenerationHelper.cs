/*
 * Contract for grouping result indicators under their categories: one method builds a
 * category-to-indicators map from a table of categories keyed by Int32, the other combines two
 * such maps into one.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.ResultsStore;

namespace SecurityAssessmentTool.Helpers
{
    public interface IReportGenerationHelper
    {
        Dictionary<ResCategory, List<ResIndicator>> CreateCategoryIndicatorsDictionary(
            Dictionary<Int32, ResCategory> categories, List<ResIndicator> indicators);

        Dictionary<ResCategory, List<ResIndicator>> MergeCategoryIndicatorsDictionary(
            Dictionary<ResCategory, List<ResIndicator>> first, Dictionary<ResCategory, List<ResIndicator>> second);
    }
}
