/*
 * Signs a user in with a personal Microsoft account through MSAL, then trades that sign-in for a
 * user token and the user token for a sandbox-scoped authorization token. LoginXboxLiveUserAsync
 * drives the sequence: it passes the MSAL access token to GetXasuToken, passes that response's
 * Token to GetXstsToken, and builds an XboxLiveAccount from the final response. Both exchanges go
 * through SendTokenRequest, which posts JSON over one shared HttpClient and turns every non-200
 * reply into an exception. A static constructor builds the single MSAL client and starts attaching a
 * token cache stored on disk, which every sign-in awaits, so silent sign-in can reuse accounts from
 * earlier runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using Microsoft.Identity.Client.Extensions.Msal;

namespace XboxServicesClient;

/// <summary>
/// Filled by JSON deserialization of the token endpoints' replies, matched by property name;
/// XboxLiveAccount re-parses the claims it needs from DisplayClaims.
/// </summary>
public class XasTokenResponse
{
    public DateTime IssueInstant { get; set; }

    public DateTime NotAfter { get; set; }

    public string Token { get; set; }

    /// <summary>
    /// Values are typed object, so System.Text.Json stores them as JsonElement; the account
    /// constructor relies on ToString returning the raw JSON text of the "xui" array.
    /// </summary>
    public Dictionary<string, object> DisplayClaims { get; set; }
}


/// <summary>
/// Carries the final authorization token and the user claims taken from it; the catalog and
/// collections clients receive it with every request.
/// </summary>
public class XboxLiveAccount : IXboxAccount
{
    public string Token { get; private set; }

    public string UserHash { get; private set; }

    public string Gamertag { get; private set; }

    public string Xuid { get; private set; }

    /// <summary>
    /// Reads only the first entry of the xui array; a missing "xui" key or "uhs" property throws,
    /// while a missing gtg or xid leaves Gamertag or Xuid null.
    /// </summary>
    internal XboxLiveAccount(XasTokenResponse xasToken)
    {
        Token = xasToken.Token;

        var xui = JsonDocument.Parse(xasToken.DisplayClaims["xui"].ToString());
        UserHash = xui.RootElement[0].GetProperty("uhs").GetString();

        JsonElement jsonValue;
        if (xui.RootElement[0].TryGetProperty("gtg", out jsonValue))
        {
            Gamertag = jsonValue.GetString();
        }

        if (xui.RootElement[0].TryGetProperty("xid", out jsonValue))
        {
            Xuid = jsonValue.GetString();
        }
    }

    /// <summary>
    /// Leaves every property null.
    /// </summary>
    public XboxLiveAccount() { }
}

public static class XboxLiveAuth
{
    /// <summary>
    /// One HttpClient is shared by all token requests instead of being created per call.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient();
    private static readonly IPublicClientApplication _app;
    private static readonly Task _cacheCreated;

    private static readonly string[] _scopes = { "Xboxlive.signin", "Xboxlive.offline_access" };

    /// <summary>
    /// Public and mutable, so any caller can change the relying party sent in the authorization
    /// request before signing in.
    /// </summary>
    public static string XSTSRelyingParty = "http://xboxlive.com";

    private static string AppId => "YOUR_CLIENT_ID";

    private static string XASUEndpoint  => "https://user.auth.xboxlive.com/user/authenticate";

    private static string XSTSEndpoint => "https://xsts.auth.xboxlive.com/xsts/authorize";

    private static string XDTSEndpoint => "https://partner.microsoft.com/xdts/authorize";

    /// <summary>
    /// Runs once before the class is first used; the authority accepts only personal Microsoft
    /// accounts, and embedded browser support lets the interactive prompt open in a Windows web
    /// view.
    /// </summary>
    static XboxLiveAuth()
    {
        _app = PublicClientApplicationBuilder.Create(AppId)
                                             .WithAuthority(AadAuthorityAudience.PersonalMicrosoftAccount, true)
                                             .WithWindowsEmbeddedBrowserSupport()
                                             .Build();
        _cacheCreated = CreateCache();
    }

    /// <summary>
    /// Persists MSAL's user token cache to a file under the local application data folder, which
    /// lets AcquireTokenSilent find tokens from earlier runs. A failure surfaces from each sign-in.
    /// </summary>
    private static async Task CreateCache()
    {
        string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        "Microsoft", "XboxLive");
        StorageCreationProperties storageProps = new StorageCreationPropertiesBuilder("det_auth.bin", cachePath).Build();
        MsalCacheHelper cacheHelper = await MsalCacheHelper.CreateAsync(storageProps);
        cacheHelper.RegisterCache(_app.UserTokenCache);
    }

    /// <summary>
    /// Without an email, the interactive prompt is always shown; with an email, the cached token is
    /// tried first and interactive sign-in with that email as login hint follows only when MSAL
    /// raises MsalUiRequiredException. Returns null only when no MSAL result exists; errors from
    /// the token exchanges propagate as exceptions.
    /// </summary>
    public static async Task<XboxLiveAccount> LoginXboxLiveUserAsync(nint parent, string sandbox, string email = null)
    {
        AuthenticationResult authResult = null;
        XboxLiveAccount xbla = null;
        await _cacheCreated;
        if (email == null || email == "")
        {
            try { authResult = await _app.AcquireTokenInteractive(_scopes).ExecuteAsync(); }
            catch (MsalUiRequiredException)
            {
                authResult = await _app.AcquireTokenInteractive(_scopes)
                                        .WithParentActivityOrWindow(parent)
                                        .ExecuteAsync();
            }
        }
        else
        {
            // The email serves as the login hint that selects a cached account.
            try { authResult = await _app.AcquireTokenSilent(_scopes, email).ExecuteAsync(); }
            catch (MsalUiRequiredException)
            {
                authResult = await _app.AcquireTokenInteractive(_scopes)
                                        .WithLoginHint(email)
                                        .WithPrompt(Prompt.NoPrompt)
                                        .WithParentActivityOrWindow(parent)
                                        .ExecuteAsync();
            }
        }

        if (authResult != null)
        {
            // Order matters: the second exchange consumes the first one's token, and the sandbox
            // enters only at that second step.
            XasTokenResponse asuResult = await GetXasuToken(authResult.AccessToken);
            XasTokenResponse xstsResult = await GetXstsToken(asuResult.Token, sandbox);
            xbla = new XboxLiveAccount(xstsResult);
        }

        return xbla;
    }

    internal static async Task<XasTokenResponse> GetXasuToken(string msaToken)
    {
        // The MSAL access token is sent as an RPS ticket with a d= prefix, so a token abc becomes
        // d=abc.
        JsonObject payload = new JsonObject()
        {
            ["TokenType"] = "JWT",
            ["RelyingParty"] = "http://auth.xboxlive.com",
            ["Properties"] = new JsonObject()
            {
                ["AuthMethod"] = "RPS",
                ["SiteName"] = "user.auth.xboxlive.com",
                ["RpsTicket"] = $"d={msaToken}"
            }
        };

        return await SendTokenRequest(XASUEndpoint, payload);
    }

    internal static async Task<XasTokenResponse> GetXstsToken(string xasuToken, string sandbox)
    {
        // The user token goes in as a one-element array; a sandbox the user may not access comes
        // back as the sandbox access error raised in SendTokenRequest.
        JsonObject payload = new JsonObject()
        {
            ["TokenType"] = "JWT",
            ["RelyingParty"] = XSTSRelyingParty,
            ["Properties"] = new JsonObject()
            {
                ["UserTokens"] = new JsonArray(xasuToken),
                ["SandboxId"] = sandbox
            }
        };

        return await SendTokenRequest(XSTSEndpoint, payload);
    }

    /// <summary>
    /// Returns the parsed token only on 200; any other status throws ApplicationException carrying
    /// the numeric code, for example "403 Forbidden". Neither token call here passes an
    /// authorization value.
    /// </summary>
    private static async Task<XasTokenResponse> SendTokenRequest(string uri, JsonObject obj, string authorization = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, XboxServiceClient.ServicesUri(new Uri(uri)));
        if (!string.IsNullOrEmpty(authorization))
        {
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        }

        var serializeOptions = new JsonSerializerOptions() { WriteIndented = true };
        string json = JsonSerializer.Serialize(obj, serializeOptions);

        request.Content = new StringContent(json);
        // StringContent defaults to text/plain, so the media type is overwritten to
        // application/json.
        request.Content.Headers.ContentType.MediaType = "application/json";

        HttpResponseMessage response = await _httpClient.SendAsync(request);

        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            return await response.Content.ReadFromJsonAsync<XasTokenResponse>();
        }
        else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // On 401 the WWW-Authenticate values are searched for
            // content_isolation_not_authorized, which yields a sandbox-specific message; any other
            // 401 falls through to the generic message.
            bool sandboxError = false;
            var authenticateHeader = response.Headers.GetValues("WWW-Authenticate");
            foreach (string header in authenticateHeader)
            {
                if (header.Contains("content_isolation_not_authorized"))
                {
                    sandboxError = true;
                    break;
                }
            }

            if (sandboxError)
            {
                throw new ApplicationException($"{(int)response.StatusCode} Sandbox access error");
            }
        }

        throw new ApplicationException($"{(int)response.StatusCode} {response.ReasonPhrase}");
    }
}
