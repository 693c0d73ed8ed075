/*
 * Store collection model: per-licence productKind and quantity. Its Entitlement shares a name with
 * the entitlement model, so the namespace import decides which type is used.
 */
using System;
using System.Text.Json.Serialization;

namespace XboxServicesClient.Models.Store
{
    public class CollectionsData
    {
        public Entitlement[] entitlements { get; set; }
    }
    public class Entitlement
    {
        public string productId { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public string skuId { get; set; }
        public string status { get; set; }
        public string productKind { get; set; }
        public uint quantity { get; set; }
    }
}
