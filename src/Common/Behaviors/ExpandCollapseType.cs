/*
 * Names the two directions of an expand or collapse action.
 */
namespace SecurityAssessmentTool.Common.Behaviors
{
    public enum ExpandCollapseType
    {
        Expand,
        Collapse
    }
}
