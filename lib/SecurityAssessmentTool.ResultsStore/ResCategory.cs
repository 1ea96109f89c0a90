using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ResultsStore
{
    /// <summary>
    /// A category with its indicators' counts and its assessment. Categories are equal by ID, so that report
    /// dictionaries keyed by them join one category's indicators from several stores.
    /// </summary>
    public class ResCategory : Category
    {
        internal readonly List<ResIndicator> Indicators = new List<ResIndicator>();

        public ResCategory(Category category)
        {
            foreach (PropertyInfo property in typeof(Category).GetProperties())
            {
                property.SetValue(this, property.GetValue(category));
            }
        }

        public int Score { get; internal set; }
        public Grade Grade { get; internal set; }
        public bool IncludeInCalculation { get; internal set; }
        public int TotalSelectedCount => Indicators.Count(i => i.Selected);
        public int CompletedCount => Indicators.Count(i => i.Selected && i.IsCompleted);

        public override bool Equals(object obj)
        {
            return obj is ResCategory category && category.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }
    }
}
