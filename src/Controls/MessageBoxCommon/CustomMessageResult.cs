/*
 * Results a custom message box returns; None is zero, the default.
 */
namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public enum CustomMessageResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        ExitTool,
        TryAgain,
        View,
        Close,
        Continue,
        OptIn
    }
}
