/*
 * Declares a store of indicators and categories that supports search and selection updates, and a
 * factory that gives one such store per IndicatorsADType.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.Common;

namespace SecurityAssessmentTool.IndicatorsStore
{
    public interface IIndicatorsStore
    {
        List<Indicator> GetIndicators();

        List<Category> GetCategories(bool selectedOnly = false);

        void SearchTextInCategoriesAndIndicators(string text, out List<Indicator> indicators, out List<Category> categories);

        void UpdateSelection(List<Guid> selectedUUIDs);

        void UpdateFilteredSelection(List<Tuple<Guid, bool?>> filteredIndicators);
    }

    public interface IStoreFactory
    {
        IIndicatorsStore GetStore(IndicatorsADType type);
    }
}
