using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraroNia.Services.Generated
{
    /// <summary>
    /// The HTTP plumbing shared by the generated service clients (UserAuthClient,
    /// UserProfileClient, PayClient): each call POSTs its args as JSON to
    /// {baseUrl}/{Service}/{Method} and reads the reply type back from the body. A refusal is
    /// HTTP 400 with an ErrorResponse body; the calling client turns it into its own
    /// ApiException&lt;ErrorResponse&gt; through makeError.
    /// </summary>
    internal static class GeneratedClientHttp
    {
        internal delegate Exception ErrorFactory(string message, int statusCode, string response, Exception inner);

        internal static string Join(string baseUrl, string service, string method)
        {
            return (baseUrl ?? string.Empty).TrimEnd('/') + "/" + service + "/" + method;
        }

        internal static async Task<TReply> PostAsync<TReply>(HttpClient http, string url, object args, ErrorFactory makeError)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(args ?? new object());
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await http.PostAsync(url, content).ConfigureAwait(false))
            {
                var body = response.Content == null
                    ? string.Empty
                    : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var status = (int)response.StatusCode;
                if (status >= 200 && status < 300)
                {
                    try
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<TReply>(body);
                    }
                    catch (Newtonsoft.Json.JsonException e)
                    {
                        throw makeError("Could not deserialize the response body.", status, body, e);
                    }
                }

                throw makeError("The HTTP status code of the response was not expected (" + status + ").", status, body, null);
            }
        }
    }
}
