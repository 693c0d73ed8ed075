// Signs in to the services and prints the account's gamertag, xuid and user hash.
// Usage: dotnet run --project examples/ServicesClientExample -- <sandbox> [email]
// With SERVICES_URL set, every request goes to that server (see README).
using XboxServicesClient;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: ServicesClientExample <sandbox> [email]");
    return 2;
}

XboxLiveAccount account = await XboxLiveAuth.LoginXboxLiveUserAsync(0, args[0], args.Length > 1 ? args[1] : null);
Console.WriteLine($"Gamertag: {account.Gamertag}");
Console.WriteLine($"Xuid:     {account.Xuid}");
Console.WriteLine($"UserHash: {account.UserHash}");
return 0;
