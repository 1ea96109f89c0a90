// Stand-in for the update server that UpdatabilityService calls: a small HTTP server on 127.0.0.1 serving updates.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace UpdateServer
{
    /// <summary>
    /// GET ping; GET version?edition=...&amp;installedVersion=..., the latest version of that edition as text (404 for an
    /// edition the data file does not list); GET content, the latest version's notification as {"url","description"}.
    /// </summary>
    public static class UpdateServer
    {
        public static async Task Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            WebApplication app = Create(url, Path.Combine(AppContext.BaseDirectory, "updates.json"));
            await app.RunAsync();
        }

        public static WebApplication Create(string url, string dataFile)
        {
            UpdateData data = JsonSerializer.Deserialize<UpdateData>(File.ReadAllText(dataFile));
            WebApplication app = WebApplication.Create();
            app.Urls.Add(url);
            app.MapGet("/ping", () => "OK");
            app.MapGet("/version", (string edition) =>
                edition != null && data.Versions.TryGetValue(edition, out string version) ? Results.Text(version) : Results.NotFound());
            app.MapGet("/content", () => Results.Json(data.Content));
            return app;
        }

        private class UpdateData
        {
            public Dictionary<string, string> Versions { get; set; }

            public Dictionary<string, string> Content { get; set; }
        }
    }
}
