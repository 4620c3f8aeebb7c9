/*
 * Turns each payment method into one POST through a shared helper, which builds the address from
 * the stored base URL, "Pay" and the method name and hands sending, reading and refusal handling
 * to GeneratedClientHttp.PostAsync.
 */
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Generated;

namespace BraroNia.Payment.V1
{
    /// <summary>
    /// The payment calls: POST {baseUrl}/Pay/{Method}, with the bearer token the HttpClient
    /// carries. A refusal throws ApiException&lt;ErrorResponse&gt; with a PayErrorCode.
    /// </summary>
    public partial class PayClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public PayClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Example: base "api/" and "ListSKU" give "api/Pay/ListSKU", as Join trims the trailing
        /// slash; a refused call's ErrorResponse is wrapped in this namespace's ApiException.
        /// </summary>
        private Task<T> Call<T>(string method, object args) =>
            GeneratedClientHttp.PostAsync<T, ErrorResponse>(_httpClient, GeneratedClientHttp.Join(_baseUrl, "Pay", method), args,
                (message, status, body, error) => new ApiException<ErrorResponse>(message, status, body, error, null));

        public Task<ListSKUReply> ListSKUAsync(ListSKURequest request) => Call<ListSKUReply>("ListSKU", request);

        public Task<ListOrderReply> ListOrderAsync(ListOrderRequest request) => Call<ListOrderReply>("ListOrder", request);

        /// <summary>
        /// Passes null args, which PostAsync sends as an empty JSON object.
        /// </summary>
        public Task<ListOrderReply> ListUnshippedOrdersAsync() => Call<ListOrderReply>("ListUnshippedOrders", null);

        public Task<PurchaseReply> PurchaseAsync(PurchaseRequest request) => Call<PurchaseReply>("Purchase", request);

        public Task<QueryOrderReply> QueryOrderAsync(QueryOrderRequest request) => Call<QueryOrderReply>("QueryOrder", request);

        public Task<ClaimReply> ClaimAsync(ClaimRequest request) => Call<ClaimReply>("Claim", request);

        /// <summary>
        /// Answers with the list of orders, as ListUnshippedOrders does.
        /// </summary>
        public Task<ListOrderReply> ClaimUnshippedOrdersAsync() => Call<ListOrderReply>("ClaimUnshippedOrders", null);
    }
}
