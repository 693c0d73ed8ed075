using System.Text.Json;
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
        string catalog = Path.Combine(SchemaXml.TempFolder(), "catalog.json");
        File.WriteAllText(catalog, JsonSerializer.Serialize(Catalog()));
        this.server = XboxServicesStub.ServicesStub.Build(new[] { "--urls", "http://127.0.0.1:0", "--catalog", catalog, "--Logging:LogLevel:Default", "Warning" });
        await this.server.StartAsync();
        this.Url = this.server.Urls.First();
        Environment.SetEnvironmentVariable("SERVICES_URL", this.Url);
    }

    public async Task DisposeAsync() => await this.server.DisposeAsync();

    /// <summary>The add-ons of GAME in catalog order: thirty, alternately Durable and Consumable, then two more.</summary>
    public static readonly string[] GameAddOns = Enumerable.Range(1, 30).Select(i => $"ADDON{i:00}").Concat(new[] { "9WZDNCRFJ140", "APP01" }).ToArray();

    public static string NewEmail(string name) => $"{name}{Guid.NewGuid():N}"[..20] + "@example.com";

    /// <summary>The test catalog: GAME and its add-ons, and OTHERGAME with one add-on.</summary>
    private static object[] Catalog()
    {
        object Product(string id, string kind, params string[] sellableBy) => new
        {
            ProductId = id,
            ProductKind = kind,
            LocalizedProperties = new[] { new { ProductTitle = "Title of " + id } },
            SellableBy = sellableBy,
        };

        return GameAddOns
            .Select((id, i) => Product(id, id == "APP01" ? "Application" : i % 2 == 0 ? "Durable" : "Consumable", "GAME"))
            .Prepend(Product("GAME", "Game"))
            .Append(Product("OTHERGAME", "Game"))
            .Append(Product("OTHERADDON", "Durable", "OTHERGAME"))
            .ToArray();
    }
}

[CollectionDefinition("services")]
public class ServicesCollection : ICollectionFixture<ServicesFixture>
{
}
