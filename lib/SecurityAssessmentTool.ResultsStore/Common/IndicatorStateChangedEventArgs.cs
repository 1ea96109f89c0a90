using System;

namespace SecurityAssessmentTool.ResultsStore.Common
{
    /// <summary>
    /// An indicator's new state, whether it is a completed one, and how many selected indicators of the store
    /// have completed so far, custom ones included.
    /// </summary>
    public class IndicatorStateChangedEventArgs : EventArgs
    {
        public ResIndicator Indicator { get; set; }
        public ExecutionState State { get; set; }
        public bool IsCompletedState { get; set; }
        public int TotalCompletedCount { get; set; }
    }
}
