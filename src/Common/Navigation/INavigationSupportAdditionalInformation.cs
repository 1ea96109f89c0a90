/*
 * Contract letting a view model say whether its additional-information menu shows.
 */
namespace SecurityAssessmentTool.Common.Navigation
{
    public interface INavigationSupportAdditionalInformation
    {
        bool CanShowAdditionalInformationMenu();
    }
}
