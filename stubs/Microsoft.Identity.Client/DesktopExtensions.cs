/*
 * Stand-in for Microsoft.Identity.Client.Desktop, which the package registry does not serve: the
 * embedded Windows browser has no place here, so asking for it changes nothing.
 */
namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithWindowsEmbeddedBrowserSupport(this PublicClientApplicationBuilder builder) => builder;
    }
}
