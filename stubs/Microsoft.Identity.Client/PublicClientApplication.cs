/*
 * Plain sign-in stand-in for Microsoft.Identity.Client (MSAL), the maker's own sign-in library; it
 * is not that library and talks to no sign-in service. It holds only the members that XboxServicesClient calls.
 * Interactive sign-in signs in the login hint's account, or, with no hint, the account typed at a
 * console prompt that stands in for the sign-in page. The access token names the signed-in account
 * ("<random>.<account>"), and each sign-in is kept in the token cache, where AcquireTokenSilent
 * finds it.
 */
using System.Security.Cryptography;

namespace Microsoft.Identity.Client
{
    public enum AadAuthorityAudience
    {
        PersonalMicrosoftAccount,
    }

    public class PublicClientApplicationBuilder
    {
        private PublicClientApplicationBuilder()
        {
        }

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder();

        public PublicClientApplicationBuilder WithAuthority(AadAuthorityAudience audience, bool validateAuthority) => this;

        public IPublicClientApplication Build() => new PublicClientApplication();
    }

    public interface IPublicClientApplication
    {
        ITokenCache UserTokenCache { get; }

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, string loginHint);
    }

    /// <summary>
    /// The user token cache: the access token of each account signed in.
    /// </summary>
    public interface ITokenCache
    {
    }

    internal class TokenCache : ITokenCache
    {
        public Dictionary<string, string> Tokens { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Writes the cache to its file, once MsalCacheHelper has registered one.
        /// </summary>
        public Action Persist { get; set; } = () => { };

        public AuthenticationResult SignIn(string account)
        {
            string token = RandomNumberGenerator.GetHexString(32, true) + "." + account;
            this.Tokens[account] = token;
            this.Persist();
            return new AuthenticationResult(token);
        }
    }

    internal class PublicClientApplication : IPublicClientApplication
    {
        private readonly TokenCache cache = new TokenCache();

        public ITokenCache UserTokenCache => this.cache;

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
            new AcquireTokenInteractiveParameterBuilder(this.cache);

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, string loginHint) =>
            new AcquireTokenSilentParameterBuilder(this.cache, loginHint);
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        private readonly TokenCache cache;

        private string loginHint;

        internal AcquireTokenInteractiveParameterBuilder(TokenCache cache)
        {
            this.cache = cache;
        }

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(nint window) => this;

        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt) => this;

        public AcquireTokenInteractiveParameterBuilder WithLoginHint(string loginHint)
        {
            this.loginHint = loginHint;
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            string account = this.loginHint;
            if (string.IsNullOrEmpty(account))
            {
                Console.Write("Sign in with your account (email): ");
                account = Console.ReadLine()?.Trim();
            }

            if (string.IsNullOrEmpty(account))
            {
                throw new MsalUiRequiredException("No account was given at the sign-in prompt.");
            }

            return Task.FromResult(this.cache.SignIn(account));
        }
    }

    public class AcquireTokenSilentParameterBuilder
    {
        private readonly TokenCache cache;

        private readonly string loginHint;

        internal AcquireTokenSilentParameterBuilder(TokenCache cache, string loginHint)
        {
            this.cache = cache;
            this.loginHint = loginHint;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            if (this.loginHint == null || !this.cache.Tokens.TryGetValue(this.loginHint, out string token))
            {
                throw new MsalUiRequiredException("The account is not in the token cache.");
            }

            return Task.FromResult(new AuthenticationResult(token));
        }
    }

    public struct Prompt
    {
        public static readonly Prompt NoPrompt = default;
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken)
        {
            this.AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }

    public class MsalUiRequiredException : Exception
    {
        public MsalUiRequiredException(string message)
            : base(message)
        {
        }
    }
}
