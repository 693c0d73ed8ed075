/*
 * Tests the catalog, collections and entitlement clients against the local server. Each test signs
 * in a new account so that its entitlements start empty. It then grants products and checks what
 * the catalog, collections and entitlement queries return. Failures the server reports show up on
 * the console, so one test captures Console.Out and restores it afterwards.
 */
using XboxServicesClient;
using XboxServicesClient.Models.Entitlements;
using Xunit;
using static Tests.ServicesFixture;

namespace Tests;

[Collection("services")]
public class StoreTests
{
    private static Task<XboxLiveAccount> SignIn() => XboxLiveAuth.LoginXboxLiveUserAsync(0, "XDKS.1", NewEmail("store"));

    /// <summary>
    /// Product ids are sorted, so the checks do not depend on the order in which the server returns
    /// them.
    /// </summary>
    private static string[] Ids(EntitlementData data) => data.entitlements.Select(e => e.productId).OrderBy(id => id).ToArray();

    [Fact]
    public async Task CatalogPagesThroughEveryAddOnAndLooksUpProducts()
    {
        XboxLiveAccount account = await SignIn();
        var catalog = new CatalogClient();

        // All 32 products sellable by GAME come back in catalog order. The first is Durable
        // because the fixture alternates kinds starting at index 0.
        var addOns = await catalog.QueryCatalogAsync(account, "GAME");
        Assert.Equal(GameAddOns, addOns.Products.Select(p => p.ProductId));
        Assert.Equal("Durable", addOns.Products[0].ProductKind);
        Assert.Equal("Title of ADDON01", addOns.Products[0].LocalizedProperties[0].ProductTitle);

        // Unknown ids are dropped, and the rest keep the order they were asked in.
        var products = await catalog.QueryProductAsync(account, new[] { "OTHERADDON", "GAME", "NOPE" });
        Assert.Equal(new[] { "OTHERADDON", "GAME" }, products.Products.Select(p => p.ProductId));
    }

    [Fact]
    public async Task CollectionsHoldOnlyRelatedEntitlementsOfTheFilteredKinds()
    {
        XboxLiveAccount account = await SignIn();
        var entitlements = new EntitlementClient();
        // OTHERADDON belongs to OTHERGAME and APP01 is an Application, so neither shows in the
        // GAME collection.
        await entitlements.AddEntitlementsAsync(account, new[] { "GAME", "ADDON01", "APP01", "OTHERADDON" });
        // Two grants of ADDON02 add up: 3 plus 2 gives quantity 5. The SKU from the first grant
        // stays after the second grant passes null.
        await entitlements.AddEntitlementsAsync(account, new[] { "ADDON02" }, "0010", 3);
        await entitlements.AddEntitlementsAsync(account, new[] { "ADDON02" }, null, 2);

        var collections = await new CollectionsClient().QueryEntitlementsAsync(account, "GAME");
        Assert.Equal(
            new[] { ("ADDON01", "Durable", 1u, (string)null), ("ADDON02", "Consumable", 5u, "0010"), ("GAME", "Game", 1u, null) },
            collections.entitlements.Select(e => (e.productId, e.productKind, e.quantity, e.skuId)).OrderBy(e => e.productId));
    }

    [Fact]
    public async Task GrantsListsAndRevokesEntitlements()
    {
        XboxLiveAccount account = await SignIn();
        var client = new EntitlementClient();
        TextWriter output = Console.Out;
        var printed = new StringWriter();
        try
        {
            Console.SetOut(printed);
            var one = await client.AddEntitlementsAsync(account, new[] { "ADDON01" }, "0010", 2);
            Assert.Equal(("ADDON01", "0010", "add-on"), (one.entitlements[0].productId, one.entitlements[0].skuId, one.entitlements[0].type));
            Assert.Equal(new[] { "9WZDNCRFJ140", "ADDON02" }, Ids(await client.AddEntitlementsAsync(account, new[] { "ADDON02", "9WZDNCRFJ140" })));

            // A request with an unknown id still grants the known product, and prints the error
            // code with the unknown ids.
            var partial = await client.AddEntitlementsAsync(account, new[] { "ADDON03", "NOPE" });
            Assert.Contains("UnknownProduct Unknown product(s): NOPE", printed.ToString());
            Assert.Equal(new[] { "ADDON03" }, Ids(partial));
            // The listing leaves out 9WZDNCRFJ140, although it was granted above.
            Assert.Equal(new[] { "ADDON01", "ADDON02", "ADDON03" }, Ids(await client.GetEntitlementsAsync(account)));

            Assert.Equal(new[] { "ADDON01" }, Ids(await client.DeleteEntitlementsAsync(account, new[] { "ADDON01" })));
            // If any id is not held, the call returns null and prints NotEntitled. ADDON02 is
            // removed anyway, as the next listing shows.
            Assert.Null(await client.DeleteEntitlementsAsync(account, new[] { "ADDON02", "ADDON01" }));
            Assert.Contains("NotEntitled Not held: ADDON01", printed.ToString());
            Assert.Equal(new[] { "ADDON03" }, Ids(await client.GetEntitlementsAsync(account)));

            // An empty id list removes every entitlement the account holds.
            await client.DeleteEntitlementsAsync(account, Array.Empty<string>());
            Assert.Empty((await client.GetEntitlementsAsync(account)).entitlements);
        }
        finally
        {
            Console.SetOut(output);
        }
    }

    [Fact]
    public async Task TokenNotIssuedByTheServerIsRefused()
    {
        // A new XboxLiveAccount carries no token from the server, so the call fails with XErr
        // InvalidToken. The failure also carries an MSCV of 16 letters or digits followed by .0,
        // and the response body.
        var refused = await Assert.ThrowsAsync<XboxLiveException>(() => new CatalogClient().QueryProductAsync(new XboxLiveAccount(), new[] { "GAME" }));

        Assert.Equal("InvalidToken", refused.XErr);
        Assert.Matches(@"^[A-Za-z0-9]{16}\.0$", refused.MSCV);
        Assert.Contains("FailureReason", refused.ResponseBody);
    }
}
