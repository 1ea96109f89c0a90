namespace SecurityAssessmentTool.Common
{
    /// <summary>
    /// The target an indicator runs against. All stands for every indicator of the others.
    /// </summary>
    public enum IndicatorsADType
    {
        AD,
        AAD,
        Hybrid,
        All
    }
}
