/*
 * Tests the update check against a local HTTP server started per test from a JSON data file in the
 * test output folder. UpdatabilityService pings the server, asks for the latest version of an
 * edition given the installed one, and fetches the download content. UpdatabilityViewModel
 * compares its static CurrentVersion and PKLastVersion, and because those are static, each test
 * sets both before creating the view model.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Services.UpdatabilityService;
using SecurityAssessmentTool.Common.ViewModels;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class UpdateTests
    {
        // The update-server stand-in on a free port of this machine, serving its shipped data file.
        private static async Task<WebApplication> StartServer()
        {
            // Port 0 lets the system pick a free port; the bound address appears in server.Urls
            // only after StartAsync, which is why callers read Urls once this returns.
            WebApplication server = UpdateServer.UpdateServer.Create("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "updates.json"));
            await server.StartAsync();
            return server;
        }

        // As GetLastVersionFromWebServerAsync: ping, the latest version for the installed one, the content only when newer.
        [Theory]
        [InlineData("0.9.0.0", false, true)]
        [InlineData("1.0.0.0", true, false)]
        public async Task CheckForUpdatesReadsTheServer(string installed, bool isLast, bool isNewer)
        {
            // await using stops and disposes the server when the test ends, even when an assert
            // throws.
            await using WebApplication server = await StartServer();
            UpdatabilityService service = new UpdatabilityService(server.Urls.Single());
            await service.PingUpdateServerAsync(CancellationToken.None);
            UpdatabilityViewModel.CurrentVersion = installed;
            UpdatabilityViewModel.PKLastVersion = await service.GetLastPKVersionAsync(new CommunityEdition(), installed, CancellationToken.None);
            UpdatabilityViewModel viewModel = new UpdatabilityViewModel();
            Assert.Equal("1.0.0.0", UpdatabilityViewModel.PKLastVersion);
            Assert.Equal(isLast, viewModel.IsRunnningLastVersion);
            Assert.Equal(isNewer, viewModel.IsNewerVersionFound);
            // The content is fetched only when a newer version was found.
            if (viewModel.IsNewerVersionFound)
            {
                Content content = await service.GetContentAsync(CancellationToken.None);
                Assert.Equal("https://updates.assessment-tool.example/download", new Uri(content.Url).ToString());
                Assert.StartsWith("A new version", content.Description);
            }
        }

        [Fact]
        public async Task UnknownEditionCancelledRequestAndServerDownFail()
        {
            string url;
            await using (WebApplication server = await StartServer())
            {
                // The address is kept outside the block so the same URL can be tried again after
                // the server is gone.
                url = server.Urls.Single();
                UpdatabilityService service = new UpdatabilityService(url);
                // An edition name the server doesn't know makes the version request fail with
                // HttpRequestException.
                await Assert.ThrowsAsync<HttpRequestException>(() => service.GetLastPKVersionAsync(new UnknownEdition(), "1.0.0.0", CancellationToken.None));
                await Assert.ThrowsAsync<TaskCanceledException>(() => service.PingUpdateServerAsync(new CancellationToken(true)));
                await server.StopAsync();
            }
            // Once the server is stopped and disposed, nothing listens on that port, so the ping
            // fails with HttpRequestException rather than a cancellation.
            await Assert.ThrowsAsync<HttpRequestException>(() => new UpdatabilityService(url).PingUpdateServerAsync(CancellationToken.None));
        }

        // Compared as System.Version, missing parts taken as zero.
        [Theory]
        [InlineData(null, "1.0.0.0", false, false)]
        [InlineData("2.10", "2.9", false, true)]
        [InlineData("2.2.1", "2.2", false, true)]
        public void VersionRules(string last, string current, bool isLast, bool isNewer)
        {
            // A null latest version leaves both flags false; "2.10" is newer than "2.9" because
            // the parts compare as numbers, where plain string order would put it first, and
            // "2.2.1" is newer than "2.2".
            UpdatabilityViewModel.PKLastVersion = last;
            UpdatabilityViewModel.CurrentVersion = current;
            UpdatabilityViewModel viewModel = new UpdatabilityViewModel();
            Assert.Equal(isLast, viewModel.IsRunnningLastVersion);
            Assert.Equal(isNewer, viewModel.IsNewerVersionFound);
        }

        /// <summary>
        /// Only the partner name differs from the community edition, so the unknown-edition failure
        /// comes from that name alone.
        /// </summary>
        private class UnknownEdition : CommunityEdition
        {
            public override string PartnerName => "Unknown Edition";
        }
    }
}
