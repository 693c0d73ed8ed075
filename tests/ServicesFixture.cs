using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests;

/// <summary>
/// Starts the stand-in server on a loopback port and points SERVICES_URL at it, for the tests of
/// the services collection, which run one at a time since they share that setting and the console.
/// </summary>
public sealed class ServicesFixture : IAsyncLifetime
{
    private WebApplication server;

    public string Url { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        this.server = XboxServicesStub.ServicesStub.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
        await this.server.StartAsync();
        this.Url = this.server.Urls.First();
        Environment.SetEnvironmentVariable("SERVICES_URL", this.Url);
    }

    public async Task DisposeAsync() => await this.server.DisposeAsync();
}

[CollectionDefinition("services")]
public class ServicesCollection : ICollectionFixture<ServicesFixture>
{
}
