using System.Collections.Generic;

namespace SecurityAssessmentTool.IndicatorsStore
{
    /// <summary>
    /// The indicators configuration: its texts, the categories, the indicators and the ANSSI levels.
    /// </summary>
    public class IndicatorsConfiguration
    {
        public string SATDescription { get; set; }
        public string ScoringMethod { get; set; }
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Indicator> Indicators { get; set; } = new List<Indicator>();
        public List<ANSSILevel> ANSSILevels { get; set; }
    }

    public class ANSSILevel
    {
        public int Level { get; set; }
        public string Description { get; set; }
    }
}
