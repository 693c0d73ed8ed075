// Signs in to the services and prints the account's gamertag, xuid and user hash. Given a product
// id, it then looks up the product's add-ons in the catalog, grants two of them, prints the
// account's entitlements and the collections entries for the product, revokes one and prints them
// again. When the catalog lists no add-on for the product, it says so and exits 1 before anything
// is granted or revoked.
// Usage: dotnet run --project examples/ServicesClientExample -- <sandbox> [email [productId]]
// With SERVICES_URL set, every request goes to that server (see README).
using XboxServicesClient;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: ServicesClientExample <sandbox> [email [productId]]");
    return 2;
}

XboxLiveAccount account = await XboxLiveAuth.LoginXboxLiveUserAsync(0, args[0], args.Length > 1 ? args[1] : null);
Console.WriteLine($"Gamertag: {account.Gamertag}");
Console.WriteLine($"Xuid:     {account.Xuid}");
Console.WriteLine($"UserHash: {account.UserHash}");
if (args.Length < 3)
{
    return 0;
}

string productId = args[2];
var addOns = (await new CatalogClient().QueryCatalogAsync(account, productId)).Products;
if (addOns.Length == 0)
{
    Console.Error.WriteLine($"{productId} has no add-ons in the catalog; nothing is granted or revoked.");
    return 1;
}

Console.WriteLine($"\nAdd-ons of {productId}:");
foreach (var addOn in addOns)
{
    Console.WriteLine($"  {addOn.ProductId} {addOn.ProductKind,-20} {addOn.LocalizedProperties[0].ProductTitle}");
}

var entitlementClient = new EntitlementClient();
string[] granted = addOns.Take(2).Select(p => p.ProductId).ToArray();
await entitlementClient.AddEntitlementsAsync(account, granted);

async Task PrintHoldings(string heading)
{
    Console.WriteLine($"\n{heading}:");
    foreach (var entitlement in (await entitlementClient.GetEntitlementsAsync(account)).entitlements)
    {
        Console.WriteLine($"  entitlement {entitlement.productId} {entitlement.type} {entitlement.name}");
    }

    foreach (var entry in (await new CollectionsClient().QueryEntitlementsAsync(account, productId)).entitlements)
    {
        Console.WriteLine($"  collections {entry.productId} {entry.productKind} x{entry.quantity}");
    }
}

await PrintHoldings($"After granting {string.Join(" and ", granted)}");
await entitlementClient.DeleteEntitlementsAsync(account, granted.Take(1).ToArray());
await PrintHoldings($"After revoking {granted[0]}");
return 0;
