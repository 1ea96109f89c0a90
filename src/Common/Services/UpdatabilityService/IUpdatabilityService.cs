/*
 * Declares asynchronous update-server calls, each cancellable through a CancellationToken. They
 * fetch the latest version for an edition, ping the server, and fetch Content.
 */
using System.Net.Http;
using System.Threading.Tasks;
using SecurityAssessmentTool.Common.Editions;
using System.Threading;

namespace SecurityAssessmentTool.Common.Services.UpdatabilityService {
    public interface IUpdatabilityService {
        Task<string> GetLastPKVersionAsync(Edition edition, string currentVersionInstalled, CancellationToken cancellationToken);
        Task PingUpdateServerAsync(CancellationToken cancellationToken);
        Task<Content> GetContentAsync(CancellationToken cancellationToken);
    }
}
