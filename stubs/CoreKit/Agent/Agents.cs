// Stand-in for CoreKit.Agent (the maker's CoreKit module): the phone's platform sign-in and store
// billing, which are not rebuilt. Only the members the SDK calls, plus the hooks a test (or the
// example) uses to play the platform's part.
//
// Sign-in: AgentHub.Instance.SignInPlatformUser(type, playerId, name) signs a platform user in on
// that type's agent. While none is signed in, callLogin answers Callback.onLoginFail with
// SdkError { errorCode = "12501", message = ... }; once one is, callLogin answers Callback.onLogin
// with that user's credential JSON:
//   Apple (Apple / SdkTypeApple):  {"userId": "<playerId>", "identityToken": "<token>", "name": "<name>"}
//                                  (read by UserAuthService.AppleLogin)
//   every other type (Google / SdkTypeGpgs, SdkTypeGpgsV2, ...):
//                                  {"playerId": "<playerId>", "displayName": "<name>", "idToken": "<token>"}
//                                  (read by UserAuthService.GooglePlayLoginArgs)
//   The token is the one given, else "apple-identity-token:<playerId>" / "gp-id-token:<playerId>".
// Answers come asynchronously (ReplyDelayMs after the call returns), as on a phone: the SDK
// subscribes to its hot subject only after callLogin returns.
//
// Billing answers unpaid: callPay answers Callback.onPay with PAY_FAILURE unless a test queued the
// next outcome with Pay.SetNextPayOutcome. callPrePayInfo answers PrePayOption (not cancel unless a
// test sets it). callGetHistoryOrders answers the store's history, empty until Pay.AddHistoryOrder.
// Each agent records what it was given in public lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CoreKit.Config;
using Newtonsoft.Json;

namespace CoreKit.Agent
{
    public enum PayState
    {
        PAY_SUCCESS,
        PAY_FAILURE,
        PAY_CANCEL,
        PAY_OTHER,
    }

    /// <summary>A platform's sign-in error. errorCode is numeric text, such as "12501".</summary>
    public class SdkError
    {
        public string errorCode;
        public string message;

        public override string ToString() => $"{errorCode}: {message}";
    }

    /// <summary>What the store reports about a payment.</summary>
    public class ParamPay
    {
        public string orderId;
        public string productId;
        /// <summary>The store's receipt; the SDK sends it with the claim.</summary>
        public string extra;

        public override string ToString() => $"orderId={orderId} productId={productId} extra={extra}";
    }

    /// <summary>The agents' callbacks. Public delegate fields, so a test can raise them too.</summary>
    public class AgentCallback
    {
        public Action<string, SdkAgent> onLogin;
        public Action<SdkError, SdkAgent> onLoginFail;
        public Action<string, SdkAgent> onSwitchUser;
        public Action<ParamPay, PayState, SdkAgent> onPay;
    }

    /// <summary>The platform user the game told the agents about.</summary>
    public class AgentUserInfo
    {
        public string UserId { get; private set; }
        public string UserName { get; private set; }

        public void SetUserId(string id) => UserId = id;
        public void SetUserName(string name) => UserName = name;
    }

    public class AgentHub
    {
        public static AgentHub Instance { get; } = new AgentHub();

        private readonly object _gate = new object();
        private readonly Dictionary<UniversalSdkType, SdkAgent> _accountAgents = new Dictionary<UniversalSdkType, SdkAgent>();
        private SdkAgent _account;

        public AgentHub()
        {
            Pay = new BasePayAgent(this, UniversalSdkType.Google);
        }

        public AgentCallback Callback { get; } = new AgentCallback();

        public AgentUserInfo userInfo { get; } = new AgentUserInfo();

        /// <summary>The store's billing agent.</summary>
        public BasePayAgent Pay { get; }

        /// <summary>The account agent of the latest sign-in (callLogin or switch); Google's before any.</summary>
        public SdkAgent Account
        {
            get
            {
                lock (_gate)
                {
                    return _account ?? GetAccountAgent(UniversalSdkType.Google);
                }
            }
        }

        /// <summary>Milliseconds between a call and the agent's answer.</summary>
        public const int ReplyDelayMs = 50;

        /// <summary>The account agent of a sign-in type; one per type, never null.</summary>
        public SdkAgent GetAccountAgent(UniversalSdkType type)
        {
            lock (_gate)
            {
                if (!_accountAgents.TryGetValue(type, out var agent))
                {
                    agent = new SdkAgent(this, type);
                    _accountAgents[type] = agent;
                }

                return agent;
            }
        }

        /// <summary>The store's billing agent, whatever the type.</summary>
        public BasePayAgent GetPayAgent(UniversalSdkType type) => Pay;

        // ---- test-facing ----

        /// <summary>Signs a platform user in on the agent of that type.</summary>
        public void SignInPlatformUser(UniversalSdkType type, string playerId, string name, string token = null)
        {
            GetAccountAgent(type).SignInPlatformUser(playerId, name, token);
        }

        public void SignOutPlatformUser(UniversalSdkType type)
        {
            GetAccountAgent(type).SignOutPlatformUser();
        }

        /// <summary>
        /// The platform switches to another user: signs that user in on the agent of the type and
        /// raises Callback.onSwitchUser with the user's credential JSON, asynchronously.
        /// </summary>
        public void SwitchPlatformUser(UniversalSdkType type, string playerId, string name, string token = null)
        {
            var agent = GetAccountAgent(type);
            agent.SignInPlatformUser(playerId, name, token);
            var json = agent.PlatformUserJson;
            SetAccount(agent);
            Answer(() => Callback.onSwitchUser?.Invoke(json, agent));
        }

        internal void SetAccount(SdkAgent agent)
        {
            lock (_gate)
            {
                _account = agent;
            }
        }

        /// <summary>Runs an agent's answer after ReplyDelayMs on a worker thread.</summary>
        internal void Answer(Action answer)
        {
            Task.Run(async () =>
            {
                await Task.Delay(ReplyDelayMs);

                try
                {
                    answer();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"[CoreKit.Agent] a callback threw: {ex}");
                }
            });
        }
    }

    /// <summary>A platform's account agent (Google Play, Apple, ...).</summary>
    public class SdkAgent
    {
        /// <summary>The errorCode callLogin answers while no platform user is signed in.</summary>
        public const string NotSignedInErrorCode = "12501";

        protected readonly AgentHub Hub;
        private readonly object _gate = new object();
        private string _platformUserJson;

        public SdkAgent(AgentHub hub, UniversalSdkType type)
        {
            Hub = hub;
            Type = type;
        }

        public UniversalSdkType Type { get; }

        // What the agent was given; lock the list to read it while calls may still come.
        public readonly List<string> LoginCalls = new List<string>();
        public readonly List<string> LogoutCalls = new List<string>();
        public readonly List<string> LoginConfirmSuccessCalls = new List<string>();

        public int LogoutCount
        {
            get { lock (LogoutCalls) return LogoutCalls.Count; }
        }

        public string LastLoginConfirmSuccess
        {
            get { lock (LoginConfirmSuccessCalls) return LoginConfirmSuccessCalls.LastOrDefault(); }
        }

        /// <summary>The signed-in platform user's credential JSON; null while none is signed in.</summary>
        public string PlatformUserJson
        {
            get { lock (_gate) return _platformUserJson; }
        }

        // ---- test-facing ----

        public void SignInPlatformUser(string playerId, string name, string token = null)
        {
            string json;
            if (Type == UniversalSdkType.Apple)
            {
                json = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["userId"] = playerId,
                    ["identityToken"] = token ?? "apple-identity-token:" + playerId,
                    ["name"] = name,
                });
            }
            else
            {
                json = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["playerId"] = playerId,
                    ["displayName"] = name,
                    ["idToken"] = token ?? "gp-id-token:" + playerId,
                });
            }

            lock (_gate)
            {
                _platformUserJson = json;
            }
        }

        public void SignOutPlatformUser()
        {
            lock (_gate)
            {
                _platformUserJson = null;
            }
        }

        // ---- called by the SDK ----

        /// <summary>
        /// Starts the platform sign-in. Answers later through Callback.onLogin with the signed-in
        /// user's credential JSON, or Callback.onLoginFail while no user is signed in.
        /// </summary>
        public void callLogin(string extra)
        {
            Record(LoginCalls, extra);
            Hub.SetAccount(this);
            var json = PlatformUserJson;
            if (json != null)
            {
                Hub.Answer(() => Hub.Callback.onLogin?.Invoke(json, this));
            }
            else
            {
                var error = new SdkError
                {
                    errorCode = NotSignedInErrorCode,
                    message = $"no {Type} platform user is signed in",
                };
                Hub.Answer(() => Hub.Callback.onLoginFail?.Invoke(error, this));
            }
        }

        /// <summary>Recorded only; the platform user stays signed in on the device.</summary>
        public void callLogout(string extra)
        {
            Record(LogoutCalls, extra);
        }

        public void callLoginConfirmSuccess(string extra)
        {
            Record(LoginConfirmSuccessCalls, extra);
        }

        protected static void Record<T>(List<T> list, T item)
        {
            lock (list)
            {
                list.Add(item);
            }
        }
    }

    /// <summary>The store's billing agent.</summary>
    public class BasePayAgent : SdkAgent
    {
        public enum ConsumeType
        {
            ConsumableProduct,
            NotConsumableProduct,
            SubscriptionProduct,
        }

        public enum PayWayOptionType
        {
            OptionStore,
            OptionCancel,
        }

        public struct ProductRequestInfo
        {
            public string id;
            public ConsumeType consumeType;
        }

        /// <summary>callPrePayInfo's answer: how the player pays, and an extra for the purchase request.</summary>
        public class PrePayInfo
        {
            public BasePayAgent.PayWayOptionType PayWayOptionType;
            public string Extra;
        }

        /// <summary>An order in the store's purchase history.</summary>
        public class HistoryOrder
        {
            public string productId;
            public string channelOrderId;
        }

        private readonly Queue<(PayState State, string Extra)> _nextPayOutcomes = new Queue<(PayState, string)>();
        private readonly List<HistoryOrder> _history = new List<HistoryOrder>();

        public BasePayAgent(AgentHub hub, UniversalSdkType type) : base(hub, type)
        {
        }

        // What the agent was given; lock the list to read it while calls may still come.
        public readonly List<string> ConfirmPaySuccessCalls = new List<string>();
        public readonly List<ProductRequestInfo[]> RequestProductInfoCalls = new List<ProductRequestInfo[]>();

        // ---- test-facing ----

        /// <summary>What callPrePayInfo answers: the pay option (not cancel by default).</summary>
        public PayWayOptionType PrePayOption = PayWayOptionType.OptionStore;

        /// <summary>Queues the outcome of the next callPay; extra is the receipt it reports.</summary>
        public void SetNextPayOutcome(PayState state, string extra = "")
        {
            lock (_nextPayOutcomes)
            {
                _nextPayOutcomes.Enqueue((state, extra ?? ""));
            }
        }

        /// <summary>Adds an order to the store's purchase history.</summary>
        public void AddHistoryOrder(string productId, string channelOrderId)
        {
            lock (_history)
            {
                _history.Add(new HistoryOrder { productId = productId, channelOrderId = channelOrderId });
            }
        }

        // ---- called by the SDK ----

        /// <summary>
        /// Starts a store payment. Answers later through Callback.onPay: the queued outcome, or
        /// PAY_FAILURE when none is queued.
        /// </summary>
        public void callPay(string orderId, string productId, string productName, long price, string extra)
        {
            (PayState State, string Extra) outcome;
            lock (_nextPayOutcomes)
            {
                outcome = _nextPayOutcomes.Count > 0 ? _nextPayOutcomes.Dequeue() : (PayState.PAY_FAILURE, "");
            }

            var param = new ParamPay { orderId = orderId, productId = productId, extra = outcome.Extra };
            Hub.Answer(() => Hub.Callback.onPay?.Invoke(param, outcome.State, this));
        }

        public Task<PrePayInfo> callPrePayInfo()
        {
            return Task.FromResult(new PrePayInfo { PayWayOptionType = PrePayOption, Extra = "" });
        }

        public Task<List<HistoryOrder>> callGetHistoryOrders(string extra)
        {
            lock (_history)
            {
                return Task.FromResult(_history.ToList());
            }
        }

        public void callConfirmPaySuccess(string channelOrderId)
        {
            Record(ConfirmPaySuccessCalls, channelOrderId);
        }

        public void callRequestProductInfo(ProductRequestInfo[] products)
        {
            Record(RequestProductInfoCalls, products);
        }
    }
}
