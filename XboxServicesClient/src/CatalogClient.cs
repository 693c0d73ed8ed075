/*
 * Looks up products in the display catalog and returns them as one CatalogData. QueryCatalogAsync
 * finds products linked to an id through the SellableBy alternate id, requesting 25 per page and
 * fetching more while HasMorePages is true, advancing the skip offset by the count each page
 * returned and appending each page to the first result's array. QueryProductAsync fetches the
 * listed ids in a single request. Every request carries a correlation vector and goes through the
 * inherited SendAndDeserializeRequestAsync with the account, no body and "2".
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.CorrelationVector;
using XboxServicesClient.Models.Catalog;

namespace XboxServicesClient;

public class CatalogClient : XboxServiceClient
{
    private String CatalogService => "https://displaycatalog.mp.microsoft.com/v7/products";

    public CatalogClient() { }

    public async Task<CatalogData> QueryCatalogAsync(XboxLiveAccount xbla, string productId, string market = "US")
    {
        int pageSkip = 0;
        // The doubled braces leave a literal {0} in the string, filled by string.Format with the
        // skip offset: 0 for the first page, 25 after a full first page.
        string uri = $"{CatalogService}/lookup?value={productId}" +
                        $"&market={market}&languages=en-US&$top=25&$skip={{0}}" +
                        $"&fieldsTemplate=StoreSDK&actionFilter=Purchase&alternateId=SellableBy";

        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, string.Format(uri, pageSkip));
        CorrelationVector cv = new CorrelationVector();
        request.Headers.Add("ms-cv", cv.Value);
        request.Headers.Add("User-Agent", "WindowsStoreSDK");

        CatalogData productData = await SendAndDeserializeRequestAsync<CatalogData>(xbla, request, null, "2");
        if (productData is not null)
        {
            bool morePages = productData.HasMorePages;
            pageSkip = pageSkip + productData.Products.Length;

            while (morePages)
            {
                request = new HttpRequestMessage(HttpMethod.Get, string.Format(uri, pageSkip));
                // Later pages send the incremented vector, keeping one correlation base across the
                // pages of this query.
                request.Headers.Add("ms-cv", cv.Increment());
                request.Headers.Add("User-Agent", "WindowsStoreSDK");

                CatalogData nextPage = await SendAndDeserializeRequestAsync<CatalogData>(xbla, request, null, "2");
                if (nextPage is not null)
                {
                    morePages = nextPage.HasMorePages;
                    pageSkip = pageSkip + nextPage.Products.Length;
                    // Pages are appended in request order to the first page's Products array.
                    productData.Products = productData.Products.Concat(nextPage.Products).ToArray();
                }
                else
                {
                    // A null page ends paging and returns what was collected so far.
                    morePages = false;
                }
            }
        }

        return productData;
    }

    public async Task<CatalogData> QueryProductAsync(XboxLiveAccount xbla, string[] productIds, string market = "US")
    {
        // Ids are joined with %2C, the URL-encoded comma, so ids A and B give bigIds=A%2CB.
        string uri = $"{CatalogService}?bigIds={string.Join("%2C", productIds)}" +
                        $"&market={market}&languages=en-US" +
                        $"&fieldsTemplate=StoreSDK";

        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, string.Format(uri));
        CorrelationVector cv = new CorrelationVector();
        request.Headers.Add("ms-cv", cv.Value);
        request.Headers.Add("User-Agent", "WindowsStoreSDK");

        return await SendAndDeserializeRequestAsync<CatalogData>(xbla, request, null, "2");
    }
}
