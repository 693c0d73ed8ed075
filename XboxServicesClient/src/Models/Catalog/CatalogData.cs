/*
 * Catalog response model: one page of products with paging data (HasMorePages, TotalResultCount).
 * Each product carries localized titles and names plus SKU availabilities that hold actions, a
 * rank and a price.
 */
using System.Text.Json.Serialization;

namespace XboxServicesClient.Models.Catalog
{
    public class CatalogData
    {
        public string[] BigIds { get; set; }
        public bool HasMorePages { get; set; }
        public Product[] Products { get; set; }
        public int TotalResultCount { get; set; }
    }

    public class Product
    {
        /// <summary>
        /// A price is reached through Product, then DisplaySkuAvailabilities, Availabilities,
        /// OrderManagementData and Price, with arrays at the first two steps.
        /// </summary>
        public DisplaySkuAvailabilities[] DisplaySkuAvailabilities { get; set; }
        public LocalizedProperties[] LocalizedProperties { get; set; }
        public string ProductId { get; set; }
        public string ProductKind { get; set; }
    }
    public class LocalizedProperties
    {
        public string DeveloperName { get; set; }
        public string PublisherName { get; set; }
        public string ProductTitle { get; set; }
    }
    public class DisplaySkuAvailabilities
    {
        public Availabilities[] Availabilities { get; set; }
    }

    public class Availabilities
    {
        public string[] Actions { get; set; }
        public string AvailabilityId { get; set; }
        public int DisplayRank { get; set; }
        public OrderManagementData OrderManagementData { get; set; }
    }

    public class OrderManagementData
    {
        public Price Price { get; set; }
    }

    public class Price
    {
        public string CurrencyCode { get; set; }
        public float ListPrice { get; set; }
    }
}
