// Stand-in for BraroNia.Services.Core's service core (the maker's core module): BraroNiaServiceCore
// with its Context, AgentAdaptor and HTTP client. Only the members the SDK calls.
//
// The HTTP client's base address comes from the environment variable BRARONIA_SERVICE_URL
// (default http://127.0.0.1:5080/), read when the BraroNiaSdkHttpClient is made. Every request
// carries the Context's token of that moment as "Authorization: Bearer <token>" (none while the
// token is empty).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CoreKit.Agent;

namespace BraroNia.Services.Core
{
    public class BraroNiaServiceCore
    {
        public ServiceContext Context { get; set; }
        public AgentAdaptor AgentAdaptor { get; set; }
        public BraroNiaSdkHttpClient Client { get; set; }

        public BraroNiaServiceCore()
        {
            Context = new ServiceContext();
            AgentAdaptor = new AgentAdaptor();
            Client = new BraroNiaSdkHttpClient(Context);
        }
    }

    /// <summary>What the services need to know about the player and the game.</summary>
    public class ServiceContext
    {
        private volatile string _token = "";

        /// <summary>The session token; sent with each request as a bearer token.</summary>
        public string Token
        {
            get => _token;
            set => _token = value ?? "";
        }

        /// <summary>The game's language name, such as "English".</summary>
        public string GameLang { get; set; } = "English";

        /// <summary>The device's id.</summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString("N");
    }

    public class BraroNiaSdkHttpClient
    {
        public const string ServiceUrlVariable = "BRARONIA_SERVICE_URL";
        public const string DefaultServiceUrl = "http://127.0.0.1:5080/";

        private readonly HttpClient _httpClient;

        public BraroNiaSdkHttpClient(ServiceContext context)
        {
            var url = Environment.GetEnvironmentVariable(ServiceUrlVariable);
            if (string.IsNullOrWhiteSpace(url))
            {
                url = DefaultServiceUrl;
            }

            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            _httpClient = new HttpClient(new BearerTokenHandler(context) { InnerHandler = new HttpClientHandler() })
            {
                BaseAddress = new Uri(url),
            };
        }

        /// <summary>The SDK reaches the transport as core.Client.Client.</summary>
        public BraroNiaSdkHttpClient Client => this;

        /// <summary>The one HttpClient of this core; its handler adds the current token.</summary>
        public HttpClient AsHttpClient() => _httpClient;

        private class BearerTokenHandler : DelegatingHandler
        {
            private readonly ServiceContext _context;

            public BearerTokenHandler(ServiceContext context)
            {
                _context = context;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                CancellationToken cancellationToken)
            {
                var token = _context.Token;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Remove("Authorization");
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                }

                return base.SendAsync(request, cancellationToken);
            }
        }
    }

    /// <summary>Hands out the platform agents; every instance gives the one AgentHub.</summary>
    public class AgentAdaptor
    {
        public AgentHub AgentHub => AgentHub.Instance;
    }
}
