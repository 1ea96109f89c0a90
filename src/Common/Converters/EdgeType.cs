/*
 * Defines two edge kinds valued 1 and 2, so the default value 0 matches neither of them.
 */
namespace SecurityAssessmentTool.Common.Converters
{
    public enum EdgeType
    {
        Last = 1,
        Index = 2
    }
}
