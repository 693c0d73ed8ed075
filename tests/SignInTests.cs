/*
 * Tests signing in against the local server that the services fixture starts. It covers a first
 * sign-in with an email, a repeat that reuses the cached identity with a new token, a sign-in that
 * reads the account from the console, and exchanges the server refuses. Being in the services
 * collection keeps these tests from running alongside others that change the same environment
 * setting and console.
 */
using XboxServicesClient;
using Xunit;
using static Tests.ServicesFixture;

namespace Tests;

[Collection("services")]
public class SignInTests
{
    [Fact]
    public async Task SignsInThroughTheHintThenSilentlyFromTheCache()
    {
        string email = NewEmail("hinted");
        XboxLiveAccount first = await XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1", email);
        // A second call with the same email keeps the gamertag, xuid and user hash but gets a
        // fresh token.
        XboxLiveAccount again = await XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1", email);

        Assert.Equal(email.Split('@')[0], first.Gamertag);
        Assert.Matches("^[0-9]+$", first.Xuid);
        Assert.Matches("^[0-9]+$", first.UserHash);
        Assert.Equal((first.Gamertag, first.Xuid, first.UserHash), (again.Gamertag, again.Xuid, again.UserHash));
        Assert.NotEqual(first.Token, again.Token);
        // After sign-in, the cache file under local application data holds the email.
        string cacheFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "XboxLive", "det_auth.bin");
        Assert.Contains(email, File.ReadAllText(cacheFile));
    }

    [Fact]
    public async Task WithoutEmailSignsInTheAccountTypedAtThePrompt()
    {
        string email = NewEmail("typed");
        TextReader input = Console.In;
        try
        {
            // Without an email, the account is read from Console.In. A reader holding the typed
            // address is swapped in here and restored in finally.
            Console.SetIn(new StringReader(email + Environment.NewLine));
            XboxLiveAccount account = await XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1");
            Assert.Equal(email.Split('@')[0], account.Gamertag);

            // Another email gives another identity, even after the prompted sign-in.
            XboxLiveAccount other = await XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1", NewEmail("other"));
            Assert.NotEqual(account.Xuid, other.Xuid);
            Assert.NotEqual(account.UserHash, other.UserHash);
        }
        finally
        {
            Console.SetIn(input);
        }
    }

    [Fact]
    public async Task RefusedExchangesThrow()
    {
        // The CLOSED.1 sandbox is refused, with the status and reason as the message.
        var sandbox = await Assert.ThrowsAsync<ApplicationException>(() => XboxLiveAuth.LoginXboxLiveUserAsync(0, "CLOSED.1", NewEmail("sandbox")));
        Assert.Equal("401 Sandbox access error", sandbox.Message);

        string relyingParty = XboxLiveAuth.XSTSRelyingParty;
        try
        {
            // XSTSRelyingParty is static and shared, so it is restored in finally. An unexpected
            // relying party is refused as 401 Unauthorized.
            XboxLiveAuth.XSTSRelyingParty = "http://other.example.com";
            var refused = await Assert.ThrowsAsync<ApplicationException>(() => XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1", NewEmail("refused")));
            Assert.Equal("401 Unauthorized", refused.Message);
        }
        finally
        {
            XboxLiveAuth.XSTSRelyingParty = relyingParty;
        }
    }
}
