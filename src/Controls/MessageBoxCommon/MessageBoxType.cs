/*
 * Kinds of message box, from plain Information or Error to loader and opt-in variants.
 */
namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public enum MessageBoxType
    {
        Information,
        Question,
        Error,
        Warning,
        Loader,
        Failed,
        OptIn,
        OptInFailed,       
        CustomLoaderFailed
    }
}
