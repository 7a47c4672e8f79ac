// Stand-in for the servers the adapters call and that can't be had here: the OAuth2 server
// (authorization-code flow and refresh), the ESB in front of EAMS (create and read service
// requests, XML) and the GIS feature server (layer queries over one JSON file per layer).
using Braroro.Elvovia.TC.Libs.DataModels.Adapters.ServiceRequest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace EsbGisServer
{
    /// <summary>
    /// Serves all three mock back ends from one minimal-API app, keeping all state in in-memory
    /// dictionaries that last as long as the process. The authorize endpoint checks Basic
    /// credentials against the EsbGisServer settings and returns a one-time code. The token and
    /// refresh endpoints each use up a code or a refresh token and issue a new token pair. The ESB
    /// endpoints check headers through Authorized, then read XML into the shared service request
    /// types, numbering new incidents upward from the start time's Unix seconds modulo 100,000,000.
    /// Layer queries filter, sort in ordinal string order, drop geometry and page over a layer's
    /// JSON file.
    /// </summary>
    public static class Server
    {
        private const string Success = "ESB00000000";

        public static async Task Main(string[] args) => await Build(args).RunAsync();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new[] { "--contentRoot", AppContext.BaseDirectory }.Concat(args).ToArray());
            var app = builder.Build();
            var settings = app.Configuration.GetSection("EsbGisServer");
            var codes = new ConcurrentDictionary<string, bool>();
            var accessTokens = new ConcurrentDictionary<string, bool>();
            var refreshTokens = new ConcurrentDictionary<string, bool>();
            var incidents = new ConcurrentDictionary<string, ServiceRequestServiceRequestCore>();
            long nextIncident = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 100_000_000;

            app.MapGet("/oauth/authorize", (HttpRequest request) =>
            {
                var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{settings["Username"]}:{settings["Password"]}"));
                if (request.Headers.Authorization != $"Basic {basic}" || request.Query["response_type"] != "code" || request.Query["client_id"] != settings["ClientId"])
                    return Results.Unauthorized();
                var code = Guid.NewGuid().ToString("N");
                codes[code] = true;
                return Results.Json(new { code });
            });

            app.MapPost("/oauth/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "authorization_code" || form["client_secret"] != settings["ClientSecret"] ||
                    request.Headers["X-IBM-Client-Id"] != settings["ClientId"] || !codes.TryRemove(form["code"].ToString(), out _))
                    return Results.BadRequest(new { error = "invalid_grant" });
                return Results.Json(IssueTokens(accessTokens, refreshTokens));
            });

            app.MapPost("/oauth/refresh", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "refresh_token" || form["client_id"] != settings["ClientId"] || form["client_secret"] != settings["ClientSecret"] ||
                    !refreshTokens.TryRemove(form["refresh_token"].ToString(), out _))
                    return Results.BadRequest(new { error = "invalid_grant" });
                return Results.Json(IssueTokens(accessTokens, refreshTokens));
            });

            app.MapPost("/esb/servicerequest/create", async (HttpRequest request) =>
            {
                if (!Authorized(request, settings, accessTokens)) return Results.Unauthorized();
                var core = Read<CreateServiceRequestType>(await new StreamReader(request.Body).ReadToEndAsync())?.eAI_Body?.ServiceRequestCore;
                if (core == null) return Xml(new CreateServiceResponseType { eAI_STATUS = Status("ESB9000001E", "Unreadable request") });
                core.IncidentId = Interlocked.Increment(ref nextIncident).ToString();
                core.Status ??= "NEW";
                incidents[core.IncidentId] = core;
                return Xml(new CreateServiceResponseType
                {
                    eAI_STATUS = Status(Success, "Service request created"),
                    eAI_BODY = new ServiceRequest { ServiceRequestCore = new ServiceRequestServiceRequestCore { IncidentId = core.IncidentId, Status = core.Status } }
                });
            });

            app.MapPost("/esb/servicerequest/read", async (HttpRequest request) =>
            {
                if (!Authorized(request, settings, accessTokens)) return Results.Unauthorized();
                var id = Read<ReadServiceRequestType>(await new StreamReader(request.Body).ReadToEndAsync())?.eAI_Body?.ServiceRequestCore?.IncidentId;
                if (id == null) return Xml(new ReadServiceResponseType { eAI_STATUS = Status("ESB9000001E", "Unreadable request") });
                if (!incidents.TryGetValue(id, out var core)) return Xml(new ReadServiceResponseType { eAI_STATUS = Status("ESB9000404E", $"No service request {id}") });
                return Xml(new ReadServiceResponseType { eAI_STATUS = Status(Success, "Service request found"), eAI_BODY = new ServiceRequest { ServiceRequestCore = core } });
            });

            app.MapGet("/gis/{layer}/FeatureServer/0/query", (string layer, HttpRequest request) =>
            {
                var file = Path.Combine(settings["DataFolder"] ?? "stubs/data", layer + ".json");
                if (!Regex.IsMatch(layer, @"^\w+$") || !File.Exists(file)) return Results.NotFound(new { error = new { code = 404, message = $"Layer {layer} not found" } });
                var features = JsonNode.Parse(File.ReadAllText(file))["features"].AsArray().Select(f => f.DeepClone()).ToList();
                var where = request.Query["where"].ToString().Trim();
                if (where != "" && where != "1=1")
                {
                    // Only an empty clause, 1=1, or a single field = 'text' comparison (with ''
                    // standing for a quote) is understood here. A feature server query in general
                    // accepts much wider SQL where clauses, and those get a 400 in this stub.
                    var match = Regex.Match(where, @"^([\w.]+)\s*=\s*'((?:[^']|'')*)'$");
                    if (!match.Success) return Results.BadRequest(new { error = new { code = 400, message = $"Unsupported where clause {where}" } });
                    var value = match.Groups[2].Value.Replace("''", "'");
                    features = features.Where(f => Attribute(f, match.Groups[1].Value)?.ToString() == value).ToList();
                }
                var orderBy = request.Query["orderByFields"].ToString();
                if (orderBy != "") features = features.OrderBy(f => Attribute(f, orderBy)?.ToString(), StringComparer.Ordinal).ToList();
                if (request.Query["returnGeometry"] == "false") features.ForEach(f => f.AsObject().Remove("geometry"));
                var offset = int.TryParse(request.Query["resultOffset"], out var o) ? o : 0;
                var count = int.TryParse(request.Query["resultRecordCount"], out var c) && c > 0 ? c : features.Count;
                var page = new JsonArray(features.Skip(offset).Take(count).ToArray());
                return Results.Json(new JsonObject { ["features"] = page, ["exceededTransferLimit"] = offset + count < features.Count });
            });

            return app;
        }

        private static object IssueTokens(ConcurrentDictionary<string, bool> accessTokens, ConcurrentDictionary<string, bool> refreshTokens)
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            accessTokens[access] = true;
            refreshTokens[refresh] = true;
            // Neither token ever expires here, even though expires_in says 3600 seconds: an access
            // token stays valid until the process ends. An OAuth2 server, by contrast, rejects a
            // token once it has expired.
            return new { access_token = access, refresh_token = refresh, token_type = "Bearer", expires_in = 3600 };
        }

        /// <summary>Each of the maxauth and client id headers and the Bearer token, when sent, must be the configured or an issued one.</summary>
        private static bool Authorized(HttpRequest request, IConfiguration settings, ConcurrentDictionary<string, bool> accessTokens)
        {
            var authorization = request.Headers.Authorization.ToString();
            bool Sent(string header, string expected) => !request.Headers.ContainsKey(header) || request.Headers[header] == expected;
            return Sent("maxauth", settings["MaxAuth"]) && Sent("X-IBM-Client-Id", settings["ClientId"]) &&
                (authorization == "" || (authorization.StartsWith("Bearer ") && accessTokens.ContainsKey(authorization.Substring(7))));
        }

        /// <summary>An attribute by name, ignoring case and any table qualifier.</summary>
        private static JsonNode Attribute(JsonNode feature, string field) =>
            feature["attributes"].AsObject().FirstOrDefault(a => string.Equals(a.Key.Split('.').Last(), field.Split('.').Last(), StringComparison.OrdinalIgnoreCase)).Value;

        private static EAI_STATUS Status(string code, string description) =>
            new EAI_STATUS { returnStatus = new ReturnStatus { returnCode = code, returnCodeDescription = description } };

        private static T Read<T>(string xml) where T : class
        {
            try { return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml)); }
            catch (InvalidOperationException) { return null; }
        }

        private static IResult Xml(object response)
        {
            var xml = new Braroro.Elvovia.Libs.Serialization.XmlSerializer().Serialize(response, Encoding.UTF8, null);
            return Results.Text(xml, "application/xml", Encoding.UTF8);
        }
    }
}
