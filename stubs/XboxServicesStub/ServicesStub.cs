/*
 * Stand-in server for the remote services that XboxServicesClient calls: the user token and authorization token
 * services, the catalog, collections and developer entitlement services. It is not those services:
 * it answers their paths on loopback (SERVICES_URL points XboxServicesClient at it) and does their work on its own
 * data. The tokens it issues are new random strings that it remembers with their account; the
 * account comes from the sign-in stand-in's access token ("<random>.<account>"). Authorization
 * tokens are issued for one relying party, http://xboxlive.com; a request for another is refused.
 * Options: --sandboxes (comma-separated sandboxes it opens, default XDKS.1) and --catalog (a JSON
 * array of products in the catalog model's shape, each with the ids it is SellableBy; default the
 * catalog.json beside it). The entitlements that accounts hold are kept in memory.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace XboxServicesStub;

public static class ServicesStub
{
    private const string RelyingParty = "http://xboxlive.com";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        string[] sandboxes = (app.Configuration["sandboxes"] ?? "XDKS.1").Split(',', StringSplitOptions.TrimEntries);
        string catalogFile = app.Configuration["catalog"] ?? Path.Combine(AppContext.BaseDirectory, "catalog.json");
        List<JsonObject> catalog = JsonNode.Parse(File.ReadAllText(catalogFile))!.AsArray().Select(p => p!.AsObject()).ToList();

        var userTokens = new ConcurrentDictionary<string, string>();
        var authorizationTokens = new ConcurrentDictionary<string, string>();
        MapTokenServices(app, sandboxes, userTokens, authorizationTokens);
        StoreServices.Map(app, catalog, authorizationTokens);
        return app;
    }

    private static void MapTokenServices(WebApplication app, string[] sandboxes, ConcurrentDictionary<string, string> userTokens, ConcurrentDictionary<string, string> authorizationTokens)
    {
        app.MapPost("/user/authenticate", (JsonObject body) =>
        {
            string ticket = body["Properties"]?["RpsTicket"]?.ToString() ?? string.Empty;
            int dot = ticket.IndexOf('.');
            if (!ticket.StartsWith("d=") || dot < 0 || dot == ticket.Length - 1)
            {
                return Results.BadRequest();
            }

            string account = ticket[(dot + 1)..];

            string token = NewToken();
            userTokens[token] = account;
            return TokenReply(token, new JsonObject { ["uhs"] = UserHash(account) });
        });

        app.MapPost("/xsts/authorize", (JsonObject body, HttpResponse response) =>
        {
            string userToken = body["Properties"]?["UserTokens"]?[0]?.ToString();
            string sandbox = body["Properties"]?["SandboxId"]?.ToString();
            if (userToken == null || !userTokens.TryGetValue(userToken, out string account) || body["RelyingParty"]?.ToString() != RelyingParty)
            {
                return Unauthorized(response, "invalid_token");
            }

            if (!sandboxes.Contains(sandbox))
            {
                return Unauthorized(response, "content_isolation_not_authorized");
            }

            string token = NewToken();
            authorizationTokens[token] = account;
            return TokenReply(token, new JsonObject
            {
                ["uhs"] = UserHash(account),
                ["gtg"] = account.Split('@')[0],
                ["xid"] = (Hash(account, 8) % 10_000_000_000_000_000).ToString(),
            });
        });
    }

    /// <summary>The account that an "XBL3.0 x=&lt;uhs&gt;;&lt;token&gt;" header was issued to, or null.</summary>
    internal static string Account(HttpRequest request, ConcurrentDictionary<string, string> authorizationTokens)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("XBL3.0 x=") || !header.Contains(';'))
        {
            return null;
        }

        string[] parts = header["XBL3.0 x=".Length..].Split(';', 2);
        return authorizationTokens.TryGetValue(parts[1], out string account) && UserHash(account) == parts[0] ? account : null;
    }

    private static string UserHash(string account) => Hash(account, 0).ToString();

    private static ulong Hash(string account, int offset) =>
        BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(account.ToLowerInvariant())), offset);

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(48));

    private static IResult TokenReply(string token, JsonObject claims) => Results.Json(new
    {
        IssueInstant = DateTime.UtcNow,
        NotAfter = DateTime.UtcNow.AddHours(16),
        Token = token,
        DisplayClaims = new { xui = new[] { claims } },
    });

    private static IResult Unauthorized(HttpResponse response, string error)
    {
        response.Headers.WWWAuthenticate = $"XSTS error=\"{error}\"";
        return Results.StatusCode(StatusCodes.Status401Unauthorized);
    }
}
