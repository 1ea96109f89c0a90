/*
 * Message action identifiers; only AddEditionToTitle, with value 0, is defined.
 */
namespace SecurityAssessmentTool.Common
{
    public enum MessageAction
    {
        AddEditionToTitle = 0,
    }
}
