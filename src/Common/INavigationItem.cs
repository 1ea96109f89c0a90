/*
 * Contract for navigation items that expose a read-only caption string.
 */
namespace SecurityAssessmentTool.Common
{
    public interface INavigationItem
    {
        string Caption { get; }
    }
}
