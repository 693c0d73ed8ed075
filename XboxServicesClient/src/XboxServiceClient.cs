/*
 * Base for service clients. It adds the XBL3.0 authorization and contract-version headers,
 * serializes an optional JSON body and sends every request through one HttpClient. A non-success
 * status becomes an XboxLiveException that carries the X-Err value, the MS-CV and the response
 * body. SendAndDeserializeRequestAsync adds JSON deserialization of a successful body on top of
 * SendRequestAsync.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace XboxServicesClient
{
    /// <summary>
    /// Message is the X-Err header value when the response has one, otherwise the HTTP exception's
    /// message.
    /// </summary>
    public class XboxLiveException : Exception
    {
        public string XErr { get; set; }
        public string MSCV { get; set; }
        public string ResponseBody { get; set; }

        public XboxLiveException(string xerr, string mscv, string body, Exception inner) : base(xerr, inner)
        {
            XErr = xerr;
            MSCV = mscv;
            ResponseBody = body;
        }
    }

    public class XboxServiceClient
    {
        /// <summary>
        /// Created once per client instance and reused for every request it sends.
        /// </summary>
        readonly HttpClient _httpClient;

        internal XboxServiceClient() 
        {
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// When SERVICES_URL is set, a request keeps its path and query and goes to that URL's
        /// scheme, host and port instead.
        /// </summary>
        internal static Uri ServicesUri(Uri uri)
        {
            string servicesUrl = Environment.GetEnvironmentVariable("SERVICES_URL");
            return string.IsNullOrEmpty(servicesUrl) ? uri : new Uri(new Uri(servicesUrl), uri.PathAndQuery);
        }

        internal async Task<T> SendAndDeserializeRequestAsync<T>(
            IXboxAccount acct, HttpRequestMessage msg, 
            JsonObject? obj = null, string contract = "2")
        {
            string responseBody =  await (await SendRequestAsync(acct, msg, obj, contract)).Content.ReadAsStringAsync();
            // Uses default serializer options, so property names must match the JSON keys exactly,
            // case included.
            return JsonSerializer.Deserialize<T>(responseBody);
        }

        internal async Task<HttpResponseMessage> SendRequestAsync(
            IXboxAccount acct, HttpRequestMessage msg, 
            JsonObject? obj = null, string contract="2")
        {
            // Add XBL headers
            msg.Headers.Remove("Authorization");
            // The header is removed first so that resending the same message never carries two
            // Authorization values. Its format is "XBL3.0 x=<UserHash>;<Token>".
            msg.Headers.Add("Authorization",
                $"XBL3.0 x={acct.UserHash};{acct.Token}");
            msg.Headers.Add("x-xbl-contract-version", contract);

            if (obj != null)
            {
                // Serialize JSON object and add in message body
                var options = new JsonSerializerOptions { WriteIndented = true };
                string postBody = JsonSerializer.Serialize(obj, options);
                msg.Content = new StringContent(postBody);
                // StringContent starts as text/plain; only the media type is changed, and the
                // charset is left as it is.
                msg.Content.Headers.ContentType.MediaType = "application/json";
            }

            // Send request
            msg.RequestUri = ServicesUri(msg.RequestUri);
            var response = await _httpClient.SendAsync(msg);

            // Handle Xbox Live error if any
            try
            {
                // Throws for any status outside 200–299; the catch below replaces that exception
                // with an XboxLiveException.
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                string mscv = String.Empty;
                string xerr;
                // Only the first X-Err value is kept; when the header is absent, the HTTP
                // exception message is used.
                if (response.Headers.TryGetValues("X-Err", out IEnumerable<string> xerrValues))
                {
                    xerr = xerrValues.FirstOrDefault();
                } else 
                {
                    xerr = ex.Message;
                }
                if (response.Headers.TryGetValues("MS-CV", out IEnumerable<string> mscvValues))
                {
                    mscv = mscvValues.FirstOrDefault();
                }
                // The body is read before throwing so that callers can parse fields such as
                // FailureReason from it.
                string responseBody = await response.Content.ReadAsStringAsync();
                throw new XboxLiveException(xerr, mscv, responseBody, ex);
            }
            return response;
        }
    }
}
