/*
 * Button combinations; underscored members such as Yes_No name two buttons.
 */
namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public enum Buttons
    {
        Yes_No,
        OK,
        Cancel,
        OK_Cancel,
        ExitTool,
        OK_TryAgain,
        View,
        None,
        Exit_Continue,
        Continue
    }
}
