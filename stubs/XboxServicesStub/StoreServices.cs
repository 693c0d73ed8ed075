/*
 * The stand-in server's catalog, collections and developer entitlement services (see
 * ServicesStub.cs). Every request must carry an authorization token that the server issued;
 * error replies carry an X-Err header, echo the request's MS-CV and hold {"FailureReason": ...}.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace XboxServicesStub;

/// <summary>
/// Serves its routes from the catalog list and an in-memory map from account to held entitlements.
/// Each handler goes through Authorized, which finds the account from the authorization header,
/// gets or creates that account's list, and runs the handler under a lock on the list, so queries,
/// grants and revokes for one account run one at a time. The lookup route keeps the products
/// SellableBy the query value and pages them with $skip and $top (defaults 0 and 25): 32 matches
/// with $skip=25 give 7 products and HasMorePages false. Replies drop SellableBy through Public. A
/// grant adds a new entitlement, or adds to the quantity of a held one whose kind ends in
/// Consumable. Revoke removes held entitlements. Unknown or unheld ids give a 400, but the other
/// ids in that request are still applied.
/// </summary>
internal static class StoreServices
{
    /// <summary>An entitlement that an account holds.</summary>
    private sealed class Held
    {
        public string ProductId { get; init; }
        public string ProductKind { get; init; }
        public string Name { get; init; }
        public string SkuId { get; set; }
        public uint Quantity { get; set; }
        public DateTime StartDate { get; } = DateTime.UtcNow;
        public DateTime EndDate { get; } = new DateTime(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);
    }

    public static void Map(WebApplication app, List<JsonObject> catalog, ConcurrentDictionary<string, string> authorizationTokens)
    {
        var holdings = new ConcurrentDictionary<string, List<Held>>();

        JsonObject Find(string id) => catalog.FirstOrDefault(p => p["ProductId"]?.ToString() == id);
        bool SellableBy(JsonObject product, string id) => product?["SellableBy"] is JsonArray ids && ids.Any(i => i?.ToString() == id);

        // Runs the handler for the account that the request's authorization token was issued to.
        IResult Authorized(HttpContext context, Func<List<Held>, IResult> handler)
        {
            string account = ServicesStub.Account(context.Request, authorizationTokens);
            if (account == null)
            {
                return Error(context, StatusCodes.Status401Unauthorized, "InvalidToken", "The authorization token was not issued by this service.");
            }

            List<Held> held = holdings.GetOrAdd(account, _ => new List<Held>());
            lock (held)
            {
                return handler(held);
            }
        }

        JsonObject Page(IEnumerable<JsonObject> products, int total, bool hasMorePages) => new JsonObject
        {
            ["BigIds"] = new JsonArray(products.Select(p => (JsonNode)JsonValue.Create(p["ProductId"]!.ToString())).ToArray()),
            ["HasMorePages"] = hasMorePages,
            ["Products"] = new JsonArray(products.Select(Public).ToArray()),
            ["TotalResultCount"] = total,
        };

        app.MapGet("/v7/products/lookup", (HttpContext context) => Authorized(context, _ =>
        {
            var query = context.Request.Query;
            List<JsonObject> sellable = catalog.Where(p => SellableBy(p, query["value"])).ToList();
            int skip = int.TryParse(query["$skip"], out int s) ? s : 0;
            int top = int.TryParse(query["$top"], out int t) ? t : 25;
            List<JsonObject> page = sellable.Skip(skip).Take(top).ToList();
            return Results.Json(Page(page, sellable.Count, skip + page.Count < sellable.Count));
        }));

        app.MapGet("/v7/products", (HttpContext context) => Authorized(context, _ =>
        {
            List<JsonObject> products = context.Request.Query["bigIds"].ToString().Split(',').Select(Find).Where(p => p != null).ToList();
            return Results.Json(Page(products, products.Count, false));
        }));

        app.MapPost("/v7.0/collections/sdkQuery", (HttpContext context, JsonObject body) => Authorized(context, held =>
        {
            string related = body["includeRelationship"]?["relatedProductId"]?.ToString();
            var kinds = (body["entitlementFilters"] as JsonArray ?? new JsonArray())
                .Select(f => f!.ToString().Split(':').Last()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var entitlements = held
                .Where(h => (h.ProductId == related || SellableBy(Find(h.ProductId), related)) && kinds.Contains(h.ProductKind))
                .Select(h => new { productId = h.ProductId, startDate = h.StartDate, endDate = h.EndDate, skuId = h.SkuId, status = "Active", productKind = h.ProductKind, quantity = h.Quantity });
            return Results.Json(new { entitlements });
        }));

        const string Developer = "/developerfd/entitlements";
        app.MapGet(Developer, (HttpContext context) => Authorized(context, held => Entitlements(held)));

        app.MapPost(Developer + "/grant", (HttpContext context, JsonObject body) => Authorized(context, held =>
        {
            var granted = new List<Held>();
            var unknown = new List<string>();
            foreach (JsonNode entry in Requested(body))
            {
                string id = entry["ProductId"]?.ToString();
                JsonObject product = Find(id);
                if (product == null)
                {
                    unknown.Add(id);
                    continue;
                }

                uint quantity = entry["Quantity"]?.GetValue<uint>() ?? 1;
                Held entitlement = held.FirstOrDefault(h => h.ProductId == id);
                if (entitlement == null)
                {
                    entitlement = new Held
                    {
                        ProductId = id,
                        ProductKind = product["ProductKind"]?.ToString(),
                        Name = product["LocalizedProperties"]?[0]?["ProductTitle"]?.ToString(),
                        SkuId = entry["SkuId"]?.ToString(),
                        Quantity = quantity,
                    };
                    held.Add(entitlement);
                }
                else if (entitlement.ProductKind.EndsWith("Consumable", StringComparison.OrdinalIgnoreCase))
                {
                    entitlement.Quantity += quantity;
                }

                granted.Add(entitlement);
            }

            return unknown.Count > 0
                ? Error(context, StatusCodes.Status400BadRequest, "UnknownProduct", "Unknown product(s): " + string.Join(", ", unknown))
                : Entitlements(granted);
        }));

        app.MapPost(Developer + "/revoke", (HttpContext context, JsonObject body) => Authorized(context, held =>
        {
            var revoked = new List<Held>();
            var notHeld = new List<string>();
            foreach (JsonNode entry in Requested(body))
            {
                string id = entry["ProductId"]?.ToString();
                Held entitlement = held.FirstOrDefault(h => h.ProductId == id);
                if (entitlement == null)
                {
                    notHeld.Add(id);
                    continue;
                }

                held.Remove(entitlement);
                revoked.Add(entitlement);
            }

            return notHeld.Count > 0
                ? Error(context, StatusCodes.Status400BadRequest, "NotEntitled", "Not held: " + string.Join(", ", notHeld))
                : Entitlements(revoked);
        }));

        app.MapDelete(Developer + "/all", (HttpContext context) => Authorized(context, held =>
        {
            var revoked = held.ToList();
            held.Clear();
            return Entitlements(revoked);
        }));
    }

    private static JsonObject Public(JsonObject product)
    {
        var copy = product.DeepClone().AsObject();
        copy.Remove("SellableBy");
        return copy;
    }

    private static IEnumerable<JsonNode> Requested(JsonObject body) =>
        (body["Entitlements"] as JsonArray ?? new JsonArray()).Where(e => e != null);

    private static IResult Entitlements(IEnumerable<Held> held) => Results.Json(new
    {
        entitlements = held.Select(h => new
        {
            type = h.ProductKind == "Game" ? "application" : "add-on",
            name = h.Name,
            productId = h.ProductId,
            startDate = h.StartDate,
            endDate = h.EndDate,
            satisfyingProductId = h.ProductId,
            skuId = h.SkuId,
            status = "Active",
        }).ToList(),
    });

    private static IResult Error(HttpContext context, int status, string xerr, string failureReason)
    {
        context.Response.Headers["X-Err"] = xerr;
        if (context.Request.Headers.TryGetValue("MS-CV", out var correlationVector))
        {
            context.Response.Headers["MS-CV"] = correlationVector;
        }

        return Results.Json(new { FailureReason = failureReason }, statusCode: status);
    }
}
