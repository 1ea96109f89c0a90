/*
 * Two styling modes; Default is zero and so the default value.
 */
namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public enum StylingMode
    {
        Default,
        Confirmation
    }
}
