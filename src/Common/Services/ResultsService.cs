using DevExpress.Mvvm.UI;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using Solbetec;
using System;
using System.Collections.Generic;

namespace SecurityAssessmentTool.Common.Services
{
    /// <summary>
    /// Service for initializing and accessing the results store.
    /// </summary>
    public class ResultsService : ServiceBase, IResultService
    {
        /// <summary>
        /// Null means not initialized or already released. GetStoreByAdType then returns null for
        /// every type.
        /// </summary>
        private Dictionary<IndicatorsADType, IResultsStore> resultsStoreDictionary = null;

        public IResultsStore GetStoreByAdType(IndicatorsADType type)
        {
            IResultsStore store = null;
            if (resultsStoreDictionary != null)
            {
                resultsStoreDictionary.TryGetValue(type, out store);
            }
            return store;
        }

        public void Initialize(IStoreFactory storeFactory)
        {
            if (storeFactory == null)
            {
                throw new ArgumentException("Indicators Store can't be null");
            }

            //If he store wasn't released then there is no need to init it again. 
            if (resultsStoreDictionary != null)
            {
                // A factory passed in now is ignored until ReleaseStore runs.
                return;
            }

            resultsStoreDictionary = new Dictionary<IndicatorsADType, IResultsStore>();

            // Builds one results store per enum value, All included, each from the factory's store
            // for that type.
            foreach (IndicatorsADType indicatorsADType in Enum.GetValues(typeof(IndicatorsADType)))
            {
                ResultsStore.ResultsStore results = new ResultsStore.ResultsStore();
                results.Initialize(storeFactory.GetStore(indicatorsADType));
                //All is supposed to be here, ignore All in the for loop. 
                resultsStoreDictionary.Add(indicatorsADType, results);
            }
        }

        /// <summary>
        /// Requires a prior Initialize. A second call throws because the dictionary is already
        /// null.
        /// </summary>
        public void ReleaseStore()
        {
            resultsStoreDictionary.Clear();
            resultsStoreDictionary = null;
        }
    }
}
