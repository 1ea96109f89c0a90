/*
 * Declares a results store provider that is initialized with an IStoreFactory, looks up stores per
 * IndicatorsADType and releases them.
 */
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.IndicatorsStore;

namespace SecurityAssessmentTool.Common.Services {
    public interface IResultService {
        void Initialize(IStoreFactory storeFactory);
        IResultsStore GetStoreByAdType(IndicatorsADType type);
        void ReleaseStore();
    }
}
