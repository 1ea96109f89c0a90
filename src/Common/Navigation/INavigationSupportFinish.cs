/*
 * Finish step contract: CanFinish reports whether Finish may currently run.
 */
namespace SecurityAssessmentTool.Common.Navigation
{
    public interface INavigationSupportFinish
    {
        void Finish();
        bool CanFinish();
    }
}
