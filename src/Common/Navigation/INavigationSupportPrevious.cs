/*
 * Backward navigation contract: CanBack reports whether Back may currently run.
 */
namespace SecurityAssessmentTool.Common.Navigation
{
    public interface INavigationSupportPrevious
    {
        void Back();
        bool CanBack();
    }
}
