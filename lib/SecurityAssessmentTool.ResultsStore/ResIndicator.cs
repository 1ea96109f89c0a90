using System;
using System.Reflection;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec.PSSecurityIndicatorResult;

namespace SecurityAssessmentTool.ResultsStore
{
    /// <summary>
    /// An indicator with its run. The runner sets ExecutionResult, then State; each change of State is reported
    /// by the results store that holds the indicator.
    /// </summary>
    public class ResIndicator : Indicator
    {
        private ExecutionState state;

        public ResIndicator(Indicator indicator)
        {
            foreach (PropertyInfo property in typeof(Indicator).GetProperties())
            {
                property.SetValue(this, property.GetValue(indicator));
            }
        }

        internal event EventHandler StateChanged;

        /// <summary>
        /// InProgress stamps StartTime; a completed state stamps CompletionTime once the indicator has started.
        /// </summary>
        public ExecutionState State
        {
            get
            {
                return state;
            }
            set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                if (value == ExecutionState.InProgress)
                {
                    StartTime = DateTime.Now;
                }
                else if (IsCompleted && StartTime != default(DateTime))
                {
                    CompletionTime = DateTime.Now;
                }
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SecurityIndicatorResult ExecutionResult { get; set; }
        public DateTime StartTime { get; private set; }
        public DateTime CompletionTime { get; private set; }

        /// <summary>
        /// The report calls the selected indicators the evaluated ones.
        /// </summary>
        public bool IsEvaluated => Selected;
        public bool IsPassed => HasCompletedWith(ScriptStatus.Pass);
        public bool IsFailed => HasCompletedWith(ScriptStatus.Failed);
        internal bool IsNotRelevant => HasCompletedWith(ScriptStatus.NotRelevant);
        public bool IsFailedToRun => HasCompletedWith(ScriptStatus.Error) || State == ExecutionState.Failed ||
            (State == ExecutionState.Completed && ExecutionResult == null);
        public bool IsAborted => State == ExecutionState.Aborted;

        internal bool IsCompleted => State == ExecutionState.Completed || State == ExecutionState.Failed || IsAborted;

        private bool HasCompletedWith(ScriptStatus status)
        {
            return State == ExecutionState.Completed && ExecutionResult?.Status == status;
        }
    }
}
