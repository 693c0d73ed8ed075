/*
 * Shape of the entitlement list, grant and revoke responses. Deserialization uses the default
 * options, so JSON keys must match these lowercase names exactly.
 */
using System;
using System.Text.Json.Serialization;

namespace XboxServicesClient.Models.Entitlements
{
    public class EntitlementData
    {
        public Entitlement[] entitlements { get; set; }
    }
    public class Entitlement
    {
        public string type { get; set; } = String.Empty;
        public string name { get; set; } = String.Empty;
        public string productId { get; set; }
        public DateTime startDate { get; set; }   
        public DateTime endDate { get; set; }
        public string satisfyingProductId { get; set; }
        public string skuId { get; set; }
        public string status { get; set; }
    }
}
