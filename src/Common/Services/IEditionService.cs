/*
 * Contract exposing an Edition, initialized from a license edition string, with a SendEditionName
 * operation.
 */
using SecurityAssessmentTool.Common.Editions;

namespace SecurityAssessmentTool.Common.Services
{
    public interface IEditionService
    {
        Edition Edition { get; }

        void Initialize(string licenseEdition);

        void SendEditionName();
    }
}
