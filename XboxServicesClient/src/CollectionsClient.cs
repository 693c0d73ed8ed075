/*
 * Queries the collections service once for the account's valid entitlements that relate to a
 * product through SellableBy, restricted to the listed entitlement types. The JSON payload, a
 * fresh correlation vector and the account go to the inherited SendAndDeserializeRequestAsync,
 * which returns the result as CollectionsData.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Microsoft.CorrelationVector;
using XboxServicesClient.Models.Store;

namespace XboxServicesClient;

public class CollectionsClient : XboxServiceClient
{
    private String CollectionsService => "https://collections.md.mp.microsoft.com/v7.0/collections/sdkQuery";

    public CollectionsClient() { }

    public async Task<CollectionsData> QueryEntitlementsAsync(XboxLiveAccount xbla, string productId)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, CollectionsService);

        // Beneficiaries is sent as an empty array, and each filter pairs a wildcard with one type,
        // so items of types not listed are not requested.
        JsonObject payload = new JsonObject()
        {
            ["validityType"] = "Valid",
            ["beneficiaries"] = new JsonArray(),
            ["includeRelationship"] = new JsonObject()
            {
                ["relatedProductId"] = productId,
                ["relationshipType"] = "SellableBy"
            },
            ["entitlementFilters"] = new JsonArray
            {
                "*:Consumable",
                "*:Durable",
                "*:Game",
                "*:PASS",
                "*:UnmanagedConsumable"
            }
        };
        CorrelationVector cv = new CorrelationVector(); 
        request.Headers.Add("ms-cv", cv.Value);
        request.Headers.Add("User-Agent", "WindowsStoreSDK");

        return await SendAndDeserializeRequestAsync<CollectionsData>(xbla, request, payload, "2");
    }
}
