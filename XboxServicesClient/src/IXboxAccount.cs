/*
 * Credentials that the base client writes into the Authorization header.
 */
namespace XboxServicesClient
{
    public interface IXboxAccount
    {
        string UserHash { get; }
        string Token { get; }
    }
}
