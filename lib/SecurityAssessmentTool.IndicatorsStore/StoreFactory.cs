using System.Linq;
using SecurityAssessmentTool.Common;

namespace SecurityAssessmentTool.IndicatorsStore
{
    /// <summary>
    /// Builds a store for each directory type from a configuration. An indicator with two or more targets is a
    /// Hybrid one, as the report reads it; the All store holds every indicator.
    /// </summary>
    public class StoreFactory : IStoreFactory
    {
        private readonly IndicatorsConfiguration configuration;

        public StoreFactory(IndicatorsConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public IIndicatorsStore GetStore(IndicatorsADType type)
        {
            return new Store(configuration, configuration.Indicators.FindAll(i => type == IndicatorsADType.All ||
                (i.Targets.Count < 2 ? i.Targets.FirstOrDefault() : IndicatorsADType.Hybrid) == type));
        }
    }
}
