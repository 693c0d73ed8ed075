/*
 * Grants, lists and revokes test licences for an account through the developer entitlement
 * endpoint. Each call builds its request, adds a fresh correlation vector in the ms-cv header, and
 * hands the request to the base class, which authenticates it, sends it and deserializes an
 * EntitlementData. When a grant or revoke fails, the service's FailureReason is printed and
 * GetEntitlementsAsync fetches the current licences to show what took effect. A failed listing is
 * logged and rethrown.
 */
using Microsoft.CorrelationVector;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using XboxServicesClient.Models.Entitlements;

namespace XboxServicesClient
{
    public class EntitlementClient : XboxServiceClient
    {

        /// <summary>
        /// Base address; the grant, revoke and all paths and the market query string are added to
        /// it.
        /// </summary>
        private string DeveloperService => 
            "https://developer.xboxservices.com/developerfd/entitlements";

        /// <summary>
        /// Only a single-product call sends skuId and quantity; with several products both are
        /// ignored. Example: ["A"], sku "0010", quantity 3 gives one entry {ProductId A, SkuId
        /// 0010, Quantity 3}, while ["A","B"] with the same arguments gives two entries holding
        /// only ProductId.
        /// </summary>
        public async Task<EntitlementData> AddEntitlementsAsync(XboxLiveAccount xbla, 
            string[] products, string? skuId = null, ulong quantity = 0, string market = "us")
        {
            try
            {
                HttpRequestMessage msg = new(
                    HttpMethod.Post, $"{DeveloperService}/grant");

                JsonArray entitlements = new();
                if (products.Length == 1)
                {
                    var entitlement = new JsonObject
                    {
                        { "ProductId", products[0] }
                    };
                    if (skuId != null)
                    {
                        entitlement.Add("SkuId", skuId);
                    }
                    // A quantity of 0, the default, leaves the key out of the entry instead of
                    // sending 0.
                    if (quantity > 0)
                    {
                        entitlement.Add("Quantity", quantity);
                    }
                    entitlements.Add(entitlement);

                }
                else
                {
                    foreach (var product in products)
                    {
                        entitlements.Add(new JsonObject
                        {
                            { "ProductId", product }
                        });
                    }
                }
                // Language is always en-us; only the market varies.
                JsonObject obj = new()
                {
                    { "Language", "en-us" },
                    { "Market", market },
                    { "Entitlements", entitlements }
                };
                var cv = new CorrelationVector();
                msg.Headers.Add("ms-cv", cv.Value);
                return await SendAndDeserializeRequestAsync<EntitlementData>(xbla, msg, obj);
            }
            catch (XboxLiveException xe)
            {
                string failureReason = "";
                // An empty body leaves the reason blank; otherwise the body is parsed and only a
                // top-level FailureReason string is read.
                if (xe.ResponseBody.Length > 0) {
                    using JsonDocument document = JsonDocument.Parse(xe.ResponseBody);
                    JsonElement root = document.RootElement;
                    if (root.TryGetProperty(
                            "FailureReason", out JsonElement failureProperty))
                    {
                        failureReason = failureProperty.GetString()!;
                    }
                }
                Console.WriteLine($"{xe.Message} {failureReason}\n(Possible partial success)");
                // Don't bother checking individual product Ids, because Catalog and Entitlement endpoints
                // report permanent add-on license as "add-on", but granting them individually returns "application".
                var allEntitlements = await GetEntitlementsAsync(xbla);
                // Narrows the account's current licences to the requested ids, so the caller sees
                // which ones are now held. Example: requesting A and B while the account holds A
                // and C returns only A.
                allEntitlements.entitlements = allEntitlements?.entitlements?.Where(e => products.Contains(e.productId)).ToArray();
                return allEntitlements;
            }
        }

        /// <summary>
        /// An empty products array removes every licence for the market with a DELETE and no body;
        /// otherwise a POST to revoke lists each id. The default market here is upper-case "US".
        /// </summary>
        public async Task<EntitlementData> DeleteEntitlementsAsync(XboxLiveAccount xbla, string[] products, string market = "US")
        {
            try
            {
                HttpRequestMessage msg;

                if (products.Length == 0)
                {
                    // Delete all
                    msg = new(
                        HttpMethod.Delete, $"{DeveloperService}/all?market={market}");
                }
                else
                {
                    // Delete a selected list
                    msg = new(
                        HttpMethod.Post, $"{DeveloperService}/revoke");

                    JsonArray entitlements = new();
                    foreach (var product in products)
                    {
                        entitlements.Add(new JsonObject
                        {
                            { "ProductId", product }
                        });
                    }
                    JsonObject obj = new()
                    {
                        { "Language", "en-us" },
                        { "Market", market },
                        { "Entitlements", entitlements }
                    };
                    // The revoke branch returns from here, so the second correlation vector below
                    // is used only for delete-all.
                    var cv = new CorrelationVector();
                    msg.Headers.Add("ms-cv", cv.Value);
                    return await SendAndDeserializeRequestAsync<EntitlementData>(xbla, msg, obj);

                }
                var cv2 = new CorrelationVector();
                msg.Headers.Add("ms-cv", cv2.Value);
                return await SendAndDeserializeRequestAsync<EntitlementData>(xbla, msg);
            }
            catch (XboxLiveException xe)
            {
                string failureReason = "";
                if (xe.ResponseBody.Length > 0)
                {
                    using JsonDocument document = JsonDocument.Parse(xe.ResponseBody);
                    JsonElement root = document.RootElement;
                    if (root.TryGetProperty(
                            "FailureReason", out JsonElement failureProperty))
                    {
                        failureReason = failureProperty.GetString()!;
                    }
                }
                Console.WriteLine($"{xe.Message} {failureReason}\n(Possible partial success)");

                var allEntitlements = await GetEntitlementsAsync(xbla);

                // Any requested id still listed is printed as not deleted; after a delete-all,
                // products is empty and nothing is printed.
                allEntitlements?.entitlements?.Where(
                    e => products.Contains(e.productId)).ToList().ForEach(
                        e => Console.WriteLine($"{e.productId} not deleted"));

                // The failure path returns null instead of a list, so callers must check the
                // result.
                return null!;
            }
        }

        /// <summary>
        /// Sends a GET with no body and contract version 2. The grant and revoke failure paths also
        /// call this method.
        /// </summary>
        public async Task<EntitlementData> GetEntitlementsAsync(XboxLiveAccount xbla, string market = "us") 
        {
            HttpRequestMessage msg = new(
                HttpMethod.Get, $"{DeveloperService}?market={market}");
            var cv = new CorrelationVector();
            msg.Headers.Add("ms-cv", cv.Value);
            try
            {
                EntitlementData result = await SendAndDeserializeRequestAsync<EntitlementData>(xbla, msg, null, "2");

                // Have to filter out ACs that says it belongs to the MSFT 12074/7 but obviously doesn't
                var idsToFilter = new string[] { "9NBLGGH18846", "9WZDNCRFJ140"};
                // The listed ids are removed from every result, so they never reach callers,
                // including the filtered lists on the failure paths.
                result.entitlements = 
                    result.entitlements.Where(
                        e => idsToFilter.Contains(e.productId) == false
                        ).ToArray();
                return result;
            }
            catch (XboxLiveException xe)
            {
                string failureReason = "";
                if (xe.ResponseBody.Length > 0)
                {
                    using JsonDocument document = JsonDocument.Parse(xe.ResponseBody);
                    JsonElement root = document.RootElement;
                    if (root.TryGetProperty(
                            "FailureReason", out JsonElement failureProperty))
                    {
                        failureReason = failureProperty.GetString()!;
                    }
                }
                Console.WriteLine($"Exception from GET {DeveloperService}: {xe.Message} {failureReason}");
                // Rethrows the same XboxLiveException; when called from a grant or revoke catch
                // block, it escapes that block too.
                throw;
            }
        }
    }
}
