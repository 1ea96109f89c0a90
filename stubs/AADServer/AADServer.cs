// Stand-in for the Azure AD sign-in and Microsoft Graph services, written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;

namespace AADServer
{
    /// <summary>
    /// POST {tenant}/oauth2/v2.0/token (client credentials) issues a bearer token for the data file's tenant, application
    /// and secret. With that token: GET v1.0/organization, GET v1.0/servicePrincipals?$filter=(appid eq '...'),
    /// GET v1.0/servicePrincipals/{id}/appRoleAssignments (the application's granted Graph roles) and GET v1.0/users,
    /// in pages linked by @odata.nextLink.
    /// </summary>
    public static class AADServer
    {
        private const string GraphAppId = "00000003-0000-0000-c000-000000000000";

        public static async Task Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5090";
            WebApplication app = Create(url, Path.Combine(AppContext.BaseDirectory, "aad.json"));
            await app.RunAsync();
        }

        public static WebApplication Create(string url, string dataFile)
        {
            AADData data = JsonSerializer.Deserialize<AADData>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip });
            // One random token per server run; unlike the signed Azure AD tokens, which expire, it
            // stays valid until the process stops, whatever expires_in reports.
            string token = Guid.NewGuid().ToString("N");
            ServicePrincipal graph = data.ServicePrincipals.Single(s => s.AppId == GraphAppId);
            string applicationId = data.ServicePrincipals.Single(s => s.AppId == data.AppId).Id;
            WebApplication app = WebApplication.Create();
            app.Urls.Add(url);
            app.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                // Unlike the Azure AD v2.0 endpoint, which requires a scope for the client
                // credentials grant, this stub neither needs nor checks one.
                return tenant == data.Tenant && form["client_id"] == data.AppId && form["client_secret"] == data.Secret && form["grant_type"] == "client_credentials"
                    ? Results.Json(new { token_type = "Bearer", expires_in = 3599, access_token = token })
                    : Results.Json(new { error = "invalid_client", error_description = "The tenant, client id or client secret is not valid." }, statusCode: 401);
            });

            RouteGroupBuilder v1 = app.MapGroup("/v1.0").AddEndpointFilter(async (context, next) =>
                context.HttpContext.Request.Headers.Authorization == "Bearer " + token ? await next(context)
                    : Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or not valid." } }, statusCode: 401));
            v1.MapGet("/organization", () => Results.Json(new { value = new[] { new { id = data.Tenant, displayName = data.OrganizationName } } }));
            v1.MapGet("/servicePrincipals", ([FromQuery(Name = "$filter")] string filter) =>
            {
                // Only an appid eq clause is read; any other filter text returns every service
                // principal, where Graph would apply or reject it.
                Match appId = Regex.Match(filter ?? string.Empty, @"appid eq '([^']*)'", RegexOptions.IgnoreCase);
                return Results.Json(new { value = data.ServicePrincipals.Where(s => !appId.Success || s.AppId == appId.Groups[1].Value) });
            });
            v1.MapGet("/servicePrincipals/{id}/appRoleAssignments", (string id) => Results.Json(new
            {
                value = (id == applicationId ? data.GrantedRoles : new List<string>())
                    .Select(role => new { appRoleId = graph.AppRoles.Single(r => r.Value == role).Id, principalId = id, resourceId = graph.Id })
            }));
            v1.MapGet("/users", ([FromQuery(Name = "$skiptoken")] int? skip, HttpRequest request) =>
            {
                // The $skiptoken is a plain integer offset here rather than Graph's opaque token.
                int from = skip ?? 0;
                Dictionary<string, object> page = new Dictionary<string, object> { ["value"] = data.Users.Skip(from).Take(data.PageSize) };
                if (from + data.PageSize < data.Users.Count)
                {
                    QueryString query = QueryString.Create(request.Query.Where(q => q.Key != "$skiptoken")
                        .Append(new KeyValuePair<string, StringValues>("$skiptoken", (from + data.PageSize).ToString())));
                    page["@odata.nextLink"] = UriHelper.BuildAbsolute(request.Scheme, request.Host, request.PathBase, request.Path, query);
                }
                return Results.Json(page);
            });
            return app;
        }

        private class AADData
        {
            public string Tenant { get; set; }

            public string AppId { get; set; }

            public string Secret { get; set; }

            public string OrganizationName { get; set; }

            public List<ServicePrincipal> ServicePrincipals { get; set; }

            public List<string> GrantedRoles { get; set; }

            public int PageSize { get; set; }

            public List<JsonElement> Users { get; set; }
        }

        private class ServicePrincipal
        {
            public string Id { get; set; }

            public string AppId { get; set; }

            public List<AppRole> AppRoles { get; set; }
        }

        private class AppRole
        {
            public string Id { get; set; }

            public string Value { get; set; }
        }
    }
}
