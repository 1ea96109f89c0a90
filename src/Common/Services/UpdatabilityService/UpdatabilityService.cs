using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SecurityAssessmentTool.Common.Editions;

namespace SecurityAssessmentTool.Common.Services.UpdatabilityService
{
    /// <summary>
    /// Client of the update server at the URL of the settings: GET ping, GET version (the latest
    /// version for the edition and the installed version, as text) and GET content (the JSON of
    /// the latest version's notification).
    /// </summary>
    public class UpdatabilityService : IUpdatabilityService
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Uri serverUri;

        public UpdatabilityService(string url)
        {
            serverUri = new Uri(url.EndsWith("/") ? url : url + "/");
        }

        public Task PingUpdateServerAsync(CancellationToken cancellationToken)
        {
            return GetStringAsync("ping", cancellationToken);
        }

        public async Task<string> GetLastPKVersionAsync(Edition edition, string currentVersionInstalled, CancellationToken cancellationToken)
        {
            string query = "version?edition=" + Uri.EscapeDataString(edition.PartnerName) + "&installedVersion=" + Uri.EscapeDataString(currentVersionInstalled);
            return (await GetStringAsync(query, cancellationToken).ConfigureAwait(false)).Trim();
        }

        public async Task<Content> GetContentAsync(CancellationToken cancellationToken)
        {
            return JsonConvert.DeserializeObject<Content>(await GetStringAsync("content", cancellationToken).ConfigureAwait(false));
        }

        private async Task<string> GetStringAsync(string relativeUri, CancellationToken cancellationToken)
        {
            using (var response = await client.GetAsync(new Uri(serverUri, relativeUri), cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
