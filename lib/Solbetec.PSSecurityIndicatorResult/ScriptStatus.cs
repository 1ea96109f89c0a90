namespace Solbetec.PSSecurityIndicatorResult
{
    /// <summary>
    /// The outcome an indicator script reports. Unknown is the value before a script has reported.
    /// </summary>
    public enum ScriptStatus
    {
        Unknown,
        Pass,
        Failed,
        Error,
        NotRelevant
    }
}
