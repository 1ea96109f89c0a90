using System;
using System.Collections.Generic;
using System.Linq;

namespace SecurityAssessmentTool.IndicatorsStore
{
    /// <summary>
    /// The indicators of one directory type, over the categories of the configuration. The selection is kept in
    /// the configuration's indicators too, so a new StoreFactory built from IndicatorsConfig sees it.
    /// </summary>
    public class Store : IIndicatorsStore, ICloneable
    {
        private readonly List<Indicator> indicators;

        internal Store(IndicatorsConfiguration configuration, List<Indicator> indicators)
        {
            IndicatorsConfig = configuration;
            this.indicators = indicators;
        }

        public IndicatorsConfiguration IndicatorsConfig { get; }

        public List<Indicator> GetIndicators()
        {
            return indicators.ToList();
        }

        public List<Category> GetCategories(bool selectedOnly = false)
        {
            List<Category> categories = IndicatorsConfig.Categories.ConvertAll(c => c.Copy());
            categories.ForEach(c => c.Selected = indicators.Exists(i => i.Selected && i.CategoryID == c.ID));
            return categories.FindAll(c => c.Selected || !selectedOnly);
        }

        /// <summary>
        /// Finds, ignoring case, the indicators whose texts (those the selection tree searches) or whose category's
        /// name or description hold the text, and the categories of those indicators.
        /// </summary>
        public void SearchTextInCategoriesAndIndicators(string text, out List<Indicator> indicators, out List<Category> categories)
        {
            List<Category> all = GetCategories();
            List<int> matchingCategories = all.FindAll(c => Matches(text, c.Name, c.Description)).ConvertAll(c => c.ID);
            List<Indicator> found = this.indicators.FindAll(i => matchingCategories.Contains(i.CategoryID) ||
                Matches(text, new[] { i.Name, i.Description, i.Severity.ToString(), i.LikelihoodOfCompromise }
                    .Concat((i.SecurityFrameworks ?? new List<SecurityFramework>()).SelectMany(f => (f.Tags ?? new List<string>()).Append(f.Name)))
                    .ToArray()));
            indicators = found;
            categories = all.FindAll(c => found.Exists(i => i.CategoryID == c.ID));
        }

        /// <summary>
        /// Exactly the listed indicators become selected, in the whole configuration: the results stores are built
        /// for every directory type and a report is made for each one that holds selected indicators.
        /// </summary>
        public void UpdateSelection(List<Guid> selectedUUIDs)
        {
            foreach (Indicator indicator in indicators.Concat(IndicatorsConfig.Indicators))
            {
                indicator.Selected = selectedUUIDs.Contains(indicator.UUID);
            }
        }

        /// <summary>
        /// Only the listed indicators change; a null (undetermined) state counts as not selected.
        /// </summary>
        public void UpdateFilteredSelection(List<Tuple<Guid, bool?>> filteredIndicators)
        {
            foreach (Tuple<Guid, bool?> item in filteredIndicators)
            {
                foreach (Indicator indicator in indicators.Concat(IndicatorsConfig.Indicators).Where(i => i.UUID == item.Item1))
                {
                    indicator.Selected = item.Item2 == true;
                }
            }
        }

        /// <summary>
        /// A store with copies of the indicators, so that selection flags set on them stay out of this store.
        /// </summary>
        public object Clone()
        {
            return new Store(IndicatorsConfig, indicators.ConvertAll(i => i.Copy()));
        }

        private static bool Matches(string text, params string[] fields)
        {
            return fields.Any(f => f != null && f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
