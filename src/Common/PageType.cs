namespace SecurityAssessmentTool.Common
{
    /// <summary>
    /// The wizard's pages in the order they are shown. The names are the module keys, and the
    /// navigation steps forward and back by one or two from a page's value.
    /// </summary>
    public enum PageType
    {
        EULA,
        OptIn,
        Topology,
        AttackWindow,
        IndicatorsSelection,
        IndicatorsProgress,
        AssessmentReport
    }
}
