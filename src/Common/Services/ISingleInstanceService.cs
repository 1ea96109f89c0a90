/*
 * Declares a single-instance check with settable error message and header properties.
 */
namespace SecurityAssessmentTool.Common.Services {
    public interface ISingleInstanceService {
        string ErrorMessage { get; set; }
        string ErrorHeader { get; set; }
        bool IsSingleRunningInstance();
    }
}
