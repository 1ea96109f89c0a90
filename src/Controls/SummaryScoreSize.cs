/*
 * Size options for a summary score; None is zero, the default value.
 */
namespace SecurityAssessmentTool.Controls
{
    public enum SummaryScoreSize
    {
        None,
        Large,
        Medium,
        Normal
    }
}
