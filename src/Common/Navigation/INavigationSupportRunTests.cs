/*
 * Test-run contract: CanRunTests reports whether RunTests may currently run.
 */
namespace SecurityAssessmentTool.Common.Navigation
{
    public interface INavigationSupportRunTests
    {
        void RunTests();
        bool CanRunTests();
    }
}
