/*
 * Footer control lifecycle contract with a Create and an Unload operation.
 */
namespace SecurityAssessmentTool.Common.Services
{
    public interface IFooterControlService
    {
        void Create();
        void Unload();
    }
}
