namespace SecurityAssessmentTool.ResultsStore.Common
{
    /// <summary>
    /// A score's letter: A from 90, B from 80, C from 70, D from 60, F below; None where nothing was scored.
    /// </summary>
    public enum Grade
    {
        None,
        A,
        B,
        C,
        D,
        F
    }

    /// <summary>
    /// Where an indicator's run stands. Completed (whatever the script reported), Failed (could not run) and
    /// Aborted (canceled) are the completed states.
    /// </summary>
    public enum ExecutionState
    {
        NotStarted,
        InProgress,
        Completed,
        Failed,
        Aborted
    }

    public enum IndicatorProgressState
    {
        None,
        InProgress,
        Aborting,
        Completed
    }
}
