// Stands in for the game's sign-in service (/UserAuth, /UserProfile) and payment service (/Pay):
// a small HTTP server on 127.0.0.1 keeping everything in memory. This file holds the listener,
// the route table and the calls a test makes on the server object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Payment.V1;
using BraroNia.Services.UserAuthService;
using Newtonsoft.Json;

namespace BraroNia.Stubs.Server
{
    /// <summary>
    /// A refusal: HTTP 400 with ErrorResponse {"error": Code, "msg": Message}.
    /// </summary>
    public class Refusal : Exception
    {
        public int Code { get; }

        public Refusal(int code, string message) : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// One request as a route sees it.
    /// </summary>
    internal class Call
    {
        public string Body;
        public string Bearer;
        public System.Collections.Specialized.NameValueCollection Query;
        public int BadInputCode;

        public T Args<T>() where T : new()
        {
            if (string.IsNullOrWhiteSpace(Body)) return new T();
            try
            {
                return JsonConvert.DeserializeObject<T>(Body) ?? new T();
            }
            catch (JsonException e)
            {
                throw new Refusal(BadInputCode, "malformed body: " + e.Message);
            }
        }
    }

    /// <summary>
    /// The page a GET route answers with.
    /// </summary>
    internal class Page
    {
        public int Status = 200;
        public string Text;
    }

    public partial class ServicesServer : IDisposable
    {
        private readonly object _gate = new object();
        private readonly Dictionary<string, Func<Call, object>> _routes;
        private HttpListener _listener;
        private Task _loop;

        public Outbox Outbox { get; } = new Outbox();

        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:PORT, no trailing slash.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public ServicesServer()
        {
            const int badAuthArgs = (int)LoginErrorKind.InvalidArgument;
            const int badPayArgs = (int)PayErrorCode.InvalidArguments;
            _routes = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase)
            {
                // sign-in half
                ["POST /UserAuth/Login"] = c => Login(c.Args<LoginArgs>()),
                ["POST /UserAuth/RegisterByEmail"] = c => RegisterByEmail(c.Args<RegisterByEmailArgs>()),
                ["POST /UserAuth/RegisterByPhone"] = c => RegisterByPhone(c.Args<RegisterByPhoneArgs>()),
                ["POST /UserAuth/SendVerificationCode"] = c => SendVerificationCode(c.Args<SendVerificationCodeArgs>()),
                ["POST /UserAuth/ValidateVerificationCode"] = c => ValidateVerificationCode(c.Args<VerifyCodeArgs>()),
                ["POST /UserAuth/ResetPasswordByEmail"] = c => ResetPasswordByEmail(c.Args<ResetPasswordByEmailArgs>()),
                ["POST /UserAuth/ResetPasswordByPhone"] = c => ResetPasswordByPhone(c.Args<ResetPasswordByPhoneArgs>()),
                ["GET /Mail/Follow"] = c => FollowMailLink(c.Query["token"]),
                ["POST /UserProfile/GetUserProfile"] = c => GetUserProfile(Authed(c), c.Args<GetUserProfileWhereInput>()),
                ["POST /UserProfile/UpdatePasswordAuthInfo"] = c => UpdatePasswordAuthInfo(Authed(c), c.Args<EditUserProfileArgs>()),
                ["POST /UserProfile/BindingWithGooglePlay"] = c => BindGooglePlay(Authed(c), c.Args<GooglePlayLoginArgs>()),
                ["POST /UserProfile/BindingWithAppleId"] = c => BindApple(Authed(c), c.Args<AppleLogin>()),
                ["POST /UserProfile/InspectWithGooglePlay"] = c => Inspect(Platform.GooglePlay, c.Args<GooglePlayLoginArgs>().PlayerId),
                ["POST /UserProfile/InspectWithAppleId"] = c => Inspect(Platform.Apple, c.Args<AppleLogin>().UserId),
                // payment half
                ["POST /Pay/ListSKU"] = c => ListSku(Authed(c)),
                ["POST /Pay/ListOrder"] = c => ListOrder(Authed(c)),
                ["POST /Pay/ListUnshippedOrders"] = c => ListUnshippedOrders(Authed(c)),
                ["POST /Pay/Purchase"] = c => Purchase(Authed(c), c.Args<PurchaseRequest>()),
                ["POST /Pay/QueryOrder"] = c => QueryOrder(Authed(c), c.Args<QueryOrderRequest>()),
                ["POST /Pay/Claim"] = c => Claim(Authed(c), c.Args<ClaimRequest>()),
                ["POST /Pay/ClaimUnshippedOrders"] = c => ClaimUnshippedOrders(Authed(c)),
            };
            foreach (var key in new List<string>(_routes.Keys))
            {
                var handler = _routes[key];
                var bad = key.Contains("/Pay/") ? badPayArgs : badAuthArgs;
                _routes[key] = c =>
                {
                    c.BadInputCode = bad;
                    return handler(c);
                };
            }
        }

        /// <summary>Starts on a free loopback port and returns it.</summary>
        public int Start() => Start(FreePort());

        /// <summary>Starts listening on http://127.0.0.1:port/.</summary>
        public int Start(int port)
        {
            if (_listener != null) throw new InvalidOperationException("already started");
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            var listener = _listener;
            _loop = Task.Run(() => Serve(listener));
            return port;
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null) return;
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            try
            {
                _loop?.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }

        public void Dispose() => Stop();

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            int status;
            string text;
            string contentType = "application/json";
            try
            {
                var key = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
                if (!_routes.TryGetValue(key, out var route))
                {
                    throw new Refusal(-404, "no route " + key);
                }

                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var auth = request.Headers["Authorization"];
                var call = new Call
                {
                    Body = body,
                    Query = request.QueryString,
                    Bearer = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                        ? auth.Substring(7).Trim()
                        : null,
                };
                lock (_gate)
                {
                    var reply = route(call);
                    if (reply is Page page)
                    {
                        status = page.Status;
                        text = page.Text;
                        contentType = "text/plain; charset=utf-8";
                    }
                    else
                    {
                        status = 200;
                        text = JsonConvert.SerializeObject(reply);
                    }
                }
            }
            catch (Refusal r) when (r.Code == -404)
            {
                status = 404;
                text = JsonConvert.SerializeObject(new { error = 404, msg = r.Message });
            }
            catch (Refusal r)
            {
                status = 400;
                text = JsonConvert.SerializeObject(new BraroNia.Services.UserAuthService.ErrorResponse { Error = r.Code, Msg = r.Message });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] " + e);
                status = 500;
                text = JsonConvert.SerializeObject(new { error = 500, msg = e.Message });
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                response.StatusCode = status;
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception)
            {
                // the caller went away
            }
        }

        /// <summary>Follows a mailed link with a GET, as a mail reader would. True when the server took it.</summary>
        public bool FollowLink(string link)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                var response = http.GetAsync(link).GetAwaiter().GetResult();
                return response.IsSuccessStatusCode;
            }
        }
    }
}
