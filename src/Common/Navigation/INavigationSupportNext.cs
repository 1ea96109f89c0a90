/*
 * Forward navigation contract: CanNext reports whether Next may currently run.
 */
namespace SecurityAssessmentTool.Common.Navigation
{
    public interface INavigationSupportNext
    {
        void Next();
        bool CanNext();
    }
}
