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
    /// HTTP 400 with an ErrorResponse body, which the calling client turns into its own
    /// ApiException&lt;ErrorResponse&gt; through refused; anything else is a plain ApiException.
    /// </summary>
    internal static class GeneratedClientHttp
    {

        internal static string Join(string baseUrl, string service, string method)
        {
            return (baseUrl ?? string.Empty).TrimEnd('/') + "/" + service + "/" + method;
        }

        internal static async Task<TReply> PostAsync<TReply, TError>(HttpClient http, string url, object args,
            Func<string, int, string, TError, Exception> refused) where TError : class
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
                        throw new UserAuthService.ApiException("Could not deserialize the response body.", status, body, e);
                    }
                }

                if (status == 400)
                {
                    TError error = null;
                    try
                    {
                        error = Newtonsoft.Json.JsonConvert.DeserializeObject<TError>(body);
                    }
                    catch (Newtonsoft.Json.JsonException)
                    {
                    }

                    if (error != null)
                    {
                        throw refused("Refused.", status, body, error);
                    }
                }

                throw new UserAuthService.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, body, null);
            }
        }
    }
}
