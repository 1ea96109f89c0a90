/*
 * Holds summary counts for one ANSSI level in a shared base class. ANSSIModel carries the full
 * indicator objects, and ANSSIModelForHTML is built from an ANSSIModel and keeps only the
 * indicator UUIDs.
 */
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SecurityAssessmentTool.ReportSummary
{
    public class ANSSIModel : ANSSIModelBase
    {       
        public List<ResIndicator> Indicators { get; set; }
    }

    public class ANSSIModelForHTML : ANSSIModelBase
    {
        /// <summary>
        /// Copies every base field one to one. Because it calls Select on anssiModel.Indicators, a
        /// null list makes the constructor throw.
        /// </summary>
        public ANSSIModelForHTML(ANSSIModel anssiModel)
        {
            Level = anssiModel.Level;
            Description = anssiModel.Description;
            TotalCount = anssiModel.TotalCount;
            EvaluatedCount = anssiModel.EvaluatedCount;
            IOECount = anssiModel.IOECount;
            PassedCount = anssiModel.PassedCount;
            FailedToRunCount = anssiModel.FailedToRunCount;
            AbortedCount = anssiModel.AbortedCount;
            NotSelectedCount = anssiModel.NotSelectedCount;
            // Keeps the source order and any duplicates, so the UUID list lines up one to one with
            // the original indicator list.
            Indicators = anssiModel.Indicators.Select(i => i.UUID).ToList();
        }
        public List<Guid> Indicators { get; set; }
    }

    public class ANSSIModelBase
    {
        public int Level { get; set; }
        public string Description { get; set; }
        public int TotalCount { get; set; }
        public int EvaluatedCount { get; set; }
        public int IOECount { get; set; }
        public int PassedCount { get; set; }
        public int FailedToRunCount { get; set; }
        public int AbortedCount { get; set; }
        public int NotSelectedCount { get; set; }
    }
}
