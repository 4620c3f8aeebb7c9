/*
 * Wraps account services for a Unity game. Bootstrap fills the shared helper singletons, builds
 * the AccountSdk, wires the UI hooks and creates the single AccountStateManager that the login,
 * bind, inspect and profile calls read through StateManager. Login, Bind and Inspect share one
 * path. AgentLogin asks a native platform agent for a credential JSON, which is then sent to the
 * user-auth client and turned into a Result carrying SdkState or a typed Failure. Phone, mail and
 * password logins skip the agent and instead wait on the login window for a result or a close.
 * Successful calls write into StateManager.State on the main thread, and GetUserInfo and local
 * GetUserProfile read it back from there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraroNia.Services.Accounts.I2.Loc;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using CoreKit.Agent;
using CoreKit.Config;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts
{
    /// <summary>
    /// 企业账号SDK
    /// </summary>
    public class AccountSdk
    {
        /// <summary>
        /// Canvas transform found at construction. The same value becomes the parent used by
        /// AccountSdkController for loading indicators, and by Logout's dialog and ShowMsg.
        /// </summary>
        private Transform Root { get; set; }
        private GameObject LoginWindow { get; set; }

        /// <summary>
        /// Routes the shared loading, dialog and message hooks to this module's UI under the
        /// cloud-save canvas, and the open-address hook to the engine. It also signs the player in
        /// again whenever the platform reports a user switch.
        /// </summary>
        private AccountSdk(BraroNiaServiceCore core)
        {
            Root = AccountSdkUIFacade.GetCloudSaveCanvas();
            // Both loading parents point at the same cloud-save canvas, so anything that reads
            // ShowLoadingTransformParent appears under Root.
            AccountSdkController.ShowLoadingTransformParent = Root;
            AccountSdkController.ShowLoadingCloudSaveParent = Root;
            // The hooks receive the parent as an object and cast it with 'as', so a parent that is
            // not a Transform reaches UiUtil as null. The third argument of the loading hook is
            // ignored here.
            CommonUiUtil.ShowLoadingAction += (x, time,extra) =>
            {
                UiUtil.ShowLoadingWindow(x as Transform, time);
            };
            CommonUiUtil.HideLoadingAction += x => { UiUtil.HideLoadingWindow(x as Transform); };
            CommonUiUtil.ShowDialogAction += (x, title, content, agreeAction, disagreeAction, dialogOptions) =>
            {
                UiUtil.ShowDialogWindow(x as Transform, title, content, agreeAction, disagreeAction, dialogOptions);
            };
            CommonUiUtil.ShowMsgAction += (x, msg, seconds) => { UITempMsg.ShowTmpMsg(x as Transform, msg, seconds); };
            // Method group conversion: opening an address goes straight to Application.OpenURL.
            CommonUiUtil.OpenUrlAction += Application.OpenURL;

            var adaptor = core.AgentAdaptor;
            // The handler uses StateManager and AccountStateManager.Instance, which Bootstrap
            // assigns after this constructor returns, so it only works once Bootstrap has
            // finished. A switched user always signs in through the SdkTypeGpgsV2 grant, with the
            // callback JSON as the credential.
            adaptor.AgentHub.Callback.onSwitchUser += (json, agent) =>
            {
                // Without the Subscribe at the end of this chain, the Select that handles the
                // reply would never run.
                LoginByCredential(UniversalSdkType.SdkTypeGpgsV2, json)
                    .Select(r =>
                    {
                        // On failure, the agent of the previous session's LoginBy type is logged
                        // out and the local session is cleared. OnAccountChanged then fires for
                        // success and failure alike, carrying the result.
                        if (!r.IsOk())
                        {
                            adaptor.AgentHub.GetAccountAgent(AccountStateManager.Instance.State.Session.LoginBy)
                                .callLogout(string.Empty);
                            StateManager.ExternalLogout();
                            ShowMsg("切换账号失败");
                        }

                        StateManager.Events.OnAccountChanged(r);
                        return r;
                    })
                    .Subscribe();
            };
        }

        /// <summary>
        /// Set to true once Bootstrap has created and attached the state manager for this instance.
        /// </summary>
        public bool isInit;
        /// <summary>
        /// Holds the same object as AccountStateManager.Instance. Every login, bind, inspect and
        /// profile call reads its client, config, core or state through it, so it must be assigned
        /// before any of them run.
        /// </summary>
        public AccountStateManager StateManager;

        /// <summary>
        /// SDK入口函数，入口函数不对外开放
        /// </summary>
        /// <returns></returns>
        public static AccountSdk Bootstrap(AccountSdkConfig config)
        {
            // The helper singletons are filled first, ahead of any code in this class that runs at
            // construction.
            Singleton<LogHelper>.Instance.Init(new ConcreteLog());
            LogHelper.IsShowLog = true;

            Singleton<JsonHelper>.Instance.Inject(new NewtonsoftJson());

            var agent = new ConcreteDataFileAgent();
            // The same agent object serves as both Init parameters.
            Singleton<DataHelper>.Instance.Init(agent, agent);

            Singleton<Localization>.Instance.Inject(new ConcreteLocalization());
            Singleton<ResourcesHelper>.Instance.Inject(new ConcreteResources());

            var sdk = new AccountSdk(config.Core);
            // Runs before StateManager is assigned, so only the I2 language is set here and the
            // GameLang write inside SwitchLanguage is skipped.
            sdk.SwitchLanguage(config.Core.Context.GameLang);

            if (!sdk.isInit)
            {
                // Terms are attached by adding an I2 Localize component to the target's GameObject
                // and setting its Term to the given key.
                CloudSaveUiUtil.AddLocalizeAction += (x, y) => { x.gameObject.AddComponent<I2.Loc.Localize>().Term = y; };
                // Events.Initialized fires before sdk.StateManager is assigned. Listeners must
                // therefore reach the manager through AccountStateManager.Instance, not through
                // this sdk.
                AccountStateManager.Instance = new AccountStateManager(config.Core, config.Config);
                AccountStateManager.Instance.Events.Initialized();
                sdk.StateManager = AccountStateManager.Instance;
                sdk.isInit = true;
            }

            AccountSdkUIFacade.GetCloudSaveCanvas();

            return sdk;
        }

        private void AgentLogout(UniversalSdkType type)
        {
            StateManager.Core.AgentAdaptor.AgentHub.GetAccountAgent(type).callLogout(string.Empty);
        }

        public class AgentLoginResult : Result<AgentLoginResponse, SdkError>
        {
        }

        /// <summary>
        /// Json holds the raw credential string an agent reports on success. Bind and Inspect
        /// deserialize it per grant type, and Login passes it on unchanged as the credential.
        /// </summary>
        public struct AgentLoginResponse
        {
            public string Json { get; set; }
        }

        /// <summary>
        /// Asks the native agent for the given grant type to sign in, and turns its hub callback
        /// into an observable that emits one Result: Ok with the agent's JSON, or Err with its
        /// SdkError. The extra string is passed unchanged to callLogin.
        /// </summary>
        private IObservable<IResult<AgentLoginResponse, SdkError>> AgentLogin(UniversalSdkType type, string extra = "")
        {
            Debug.Log("Call agentLogin");
            var adaptor = StateManager.Core.AgentAdaptor;
            var agent = adaptor.AgentHub.GetAccountAgent(type);
            // An unconfigured type throws here, synchronously at call time, rather than as an
            // observable error.
            if (agent == null)
            {
                throw new Exception("invalid agent config");
            }

            // Each item pairs the replying agent with its result, so the Where below can check the
            // source again.
            var subject = new Subject<(SdkAgent, IResult<AgentLoginResponse, SdkError>)>();
            void OnLoginCallback(string json, SdkAgent currentAgent)
            {
                Debug.Log("receive agent callback");

                Debug.Log("agent onLoginCallback receive");
                Debug.Log($"is the some agent: {currentAgent == agent}");
                // Matching is by reference: the hub must pass back the same instance that
                // GetAccountAgent returned at the top of this method.
                if (currentAgent != agent) return;

                subject.OnNext((currentAgent, Result<AgentLoginResponse, SdkError>.Ok(new AgentLoginResponse()
                {
                    Json = json,
                })));
                // After OnCompleted a Subject ignores further OnNext calls. Only the first
                // matching reply, whether success or failure, is therefore delivered.
                subject.OnCompleted();
            }

            void OnLoginFailCallback(SdkError error, SdkAgent currentAgent)
            {
                Debug.Log("receive agent LoginFail callback");
                Debug.Log($"is the some agent: {currentAgent == agent}");
                if (currentAgent != agent) return;

                subject.OnNext((currentAgent,
                    Result<AgentLoginResponse, SdkError>.Err(error)));
                subject.OnCompleted();
            }

            adaptor.AgentHub.Callback.onLogin += OnLoginCallback;
            adaptor.AgentHub.Callback.onLoginFail += OnLoginFailCallback;


            agent.callLogin(extra);

            // The hub callbacks are shared by every agent, so the handlers above ignore replies
            // from other agents. The handlers are detached only when this agent's own reply passes
            // through.
            return subject
                .Where(tuple => tuple.Item1 == agent)
                .Select(tuple =>
                {
                    adaptor.AgentHub.Callback.onLogin -= OnLoginCallback;
                    adaptor.AgentHub.Callback.onLoginFail -= OnLoginFailCallback;
                    Debug.Log("receive message in subject observer");
                    return tuple.Item2;
                });
        }

        /// <summary>
        /// Carries the agent's errorCode and message as strings. Bind, Inspect and Login store it
        /// in Failure.Exception instead of throwing it when the native step fails.
        /// </summary>
        public class NativeClientException : Exception
        {
            public string ErrorCode;
            public string Reason;
        }

        /// <summary>
        /// Bind maps server binding errors onto these values. NativeClientError marks a failure in
        /// the agent step, and Unauthenticated also covers any exception that is not an API
        /// exception.
        /// </summary>
        public enum BindErrorKind
        {
            AlreadyExists,
            NotFound,
            Unauthenticated,
            InvalidArgument,
            UnExpected,
            NativeClientError,
            Timeout,
        }

        /// <summary>
        /// Local returns the cached state at once; Remote fetches from the server and replaces
        /// State.User.
        /// </summary>
        public enum GetUserProfileMode
        {
            Local,
            Remote,
        }

        public class BindGenericResult : Result<SdkState, Failure<BindErrorKind>>
        {
        }

        /// <summary>
        /// 账号绑定
        /// </summary>
        /// <param name="type"></param>
        /// <param name="extra"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<BindErrorKind>>> Bind(UniversalSdkType type = UniversalSdkType.Unknown, string extra = "")
        {
            // Unknown, the default, stands for the configured default grant type. If that is also
            // Unknown, the call throws synchronously.
            if (type == UniversalSdkType.Unknown)
            {
                type = StateManager.Config.GetDefaultGrantTypeKey();
                if (type == UniversalSdkType.Unknown)
                {
                    throw new Exception("invalid grantType config");
                }
            }

            // Phone, mail and password types, and SdkTypeEmp below, throw NotImplementedException
            // at call time and never reach the agent.
            var bindTypeBlackList = new List<UniversalSdkType>();
            bindTypeBlackList.Add(UniversalSdkType.SdkTypePhone);
            bindTypeBlackList.Add(UniversalSdkType.SdkTypeMail);
            bindTypeBlackList.Add(UniversalSdkType.SdkTypePassword);
            if (bindTypeBlackList.Contains(type)) throw new NotImplementedException();

            if (type == UniversalSdkType.SdkTypeEmp) throw new NotImplementedException();

            return AgentLogin(type, extra)
                .SelectMany(result =>
                {
                    Debug.Log($"send bind request, type: {type}");
                    // An agent failure becomes an Err with NativeClientError, and no server call
                    // is made.
                    if (!result.IsOk())
                    {
                        return Observable.Return<IResult<SdkState, Failure<BindErrorKind>>>(Result<SdkState, Failure<BindErrorKind>>.Err(
                            new Failure<BindErrorKind>()
                            {
                                Error = BindErrorKind.NativeClientError,
                                Exception = new NativeClientException()
                                {
                                    ErrorCode = result.Error.errorCode,
                                    Reason = result.Error.message,
                                }
                            }));
                    }

                    // Catch order matters. ApiException is handled first and mapped by its server
                    // code, and the Exception handler after it takes everything else. Both sit
                    // after BindWithType's own Select, so an exception thrown while writing the
                    // state is also turned into a Failure.
                    return BindWithType(result)
                        .Catch<IResult<SdkState, Failure<BindErrorKind>>, UserAuthService.ApiException<UserAuthService.ErrorResponse>>(ex =>
                        {
                            Debug.Log($"bind failed and got api exception, type: {type}");
                            // Example: a server error equal to BindingErrorKind.AlreadyExists
                            // gives BindErrorKind.AlreadyExists, while a code matching none of the
                            // four listed cases gives UnExpected. The caught exception is kept in
                            // Failure.Exception.
                            return Observable.Return<IResult<SdkState, Failure<BindErrorKind>>>(Result<SdkState, Failure<BindErrorKind>>.Err(
                                new Failure<BindErrorKind>()
                                {
                                    Error = ex.Result.Error switch
                                    {
                                        (int)UserAuthService.BindingErrorKind.AlreadyExists => BindErrorKind.AlreadyExists,
                                        (int)GenericErrCode.InvalidArgument => BindErrorKind.InvalidArgument,
                                        (int)GenericErrCode.Unauthenticated => BindErrorKind.Unauthenticated,
                                        (int)GenericErrCode.Timeout => BindErrorKind.Timeout,
                                        _ => BindErrorKind.UnExpected,
                                    },
                                    Exception = ex,
                                }));
                        })
                        .Catch<IResult<SdkState, Failure<BindErrorKind>>, Exception>(ex =>
                        {
                            Debug.Log(
                                $"bind failed and got unknown exception, type: {type}, e: {ex}");
                            Debug.LogException(ex);
                            // Any other exception is reported as Unauthenticated, whatever its
                            // cause.
                            return Observable.Return<IResult<SdkState, Failure<BindErrorKind>>>(
                                Result<SdkState, Failure<BindErrorKind>>.Err(new Failure<BindErrorKind>()
                                {
                                    Error = BindErrorKind.Unauthenticated,
                                    Exception = ex,
                                }));
                        });
                });

            // BindWithType runs inside the SelectMany selector and throws before the Catch
            // operators are attached. An unsupported type such as SdkTypeGpgsV2, or JSON that
            // fails to deserialize, therefore ends the stream with an error instead of a Failure.
            IObservable<IResult<SdkState, Failure<BindErrorKind>>> BindWithType(IResult<AgentLoginResponse, SdkError> result)
            {
                switch (type)
                {
                    case UniversalSdkType.SdkTypeGpgs:

                        // The agent JSON is deserialized into GooglePlayLoginArgs. On success, the
                        // returned profile replaces State.User.GooglePlay on the main thread and
                        // the whole shared state is returned.
                        return StateManager.Client.UserProfile.BindingWithGooglePlayAsync(JsonConvert.DeserializeObject<UserAuthService.GooglePlayLoginArgs>(result.Data.Json))
                            .ToObservable()
                            .ObserveOnMainThread()
                            .Select<UserAuthService.GooglePlayProfile, IResult<SdkState, Failure<BindErrorKind>>>(reply =>
                            {
                                Debug.Log($"bind success, type: {type}");
                                StateManager.State.User.GooglePlay = reply;
                                return Result<SdkState, Failure<BindErrorKind>>.Ok(StateManager.State);
                            });

                    case UniversalSdkType.SdkTypeApple:

                        // Same flow for SdkTypeApple, with the returned profile stored in
                        // State.User.Apple.
                        return StateManager.Client.UserProfile.BindingWithAppleIdAsync(JsonConvert.DeserializeObject<UserAuthService.AppleLogin>(result.Data.Json))
                            .ToObservable()
                            .ObserveOnMainThread()
                            .Select<UserAuthService.AppleProfile, IResult<SdkState, Failure<BindErrorKind>>>(reply =>
                            {
                                Debug.Log($"bind success, type: {type}");
                                StateManager.State.User.Apple = reply;
                                return Result<SdkState, Failure<BindErrorKind>>.Ok(StateManager.State);
                            });
                }
                

                throw new Exception("bind type not supported");
            }

        }


        /// <summary>
        /// 获取最新用户信息
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public IObservable<SdkState> GetUserProfile(GetUserProfileMode mode = GetUserProfileMode.Remote)
        {
            // Local mode returns the current in-memory state without a request, so it shows
            // whatever the last login, bind or fetch left there.
            if (mode == GetUserProfileMode.Local)
            {
                return Observable.Return(StateManager.State);
            }

            // The request asks for every grant type the config knows. User.From builds a new User
            // that replaces the old one, so a User obtained earlier from GetUserInfo keeps the old
            // object. After ten seconds without a reply, Timeout errors the stream with a
            // TimeoutException and the reply is no longer handled.
            return StateManager.Client.UserProfile.GetUserProfileAsync(
                new UserAuthService.GetUserProfileWhereInput()
                {
                    GrantTypes = StateManager.Config.GetAllGrantTypeKey()
                })
                .ToObservable()
                .ObserveOnMainThread()
                .Select(reply =>
                {
                    StateManager.State.User = User.From(reply);
                    Debug.Log($"[nativeUserInfo] refresh user profile, nativeUser is null: {StateManager.State.User.NativeUserInfo == null}");
                    return StateManager.State;
                })
                .Timeout(TimeSpan.FromSeconds(10f));
        }


        /// <summary>
        /// Returns the cached User without any request.
        /// </summary>
        public User GetUserInfo()
        {
            return StateManager.State.User;
        }

        public class InspectGenericResult : Result<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>
        {
        }

        /// <summary>
        /// 探查账号是否存在
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IObservable<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>> Inspect(UniversalSdkType type = UniversalSdkType.Unknown)
        {
            // Only SdkTypeApple and SdkTypeGpgs are accepted, so the default Unknown throws at
            // call time.
            if (type != UniversalSdkType.SdkTypeApple && type != UniversalSdkType.SdkTypeGpgs)
            {
                throw new Exception("inspect type not supported");
            }
            return AgentLogin(type)
                .SelectMany(result =>
                {
                    if (!result.IsOk())
                    {
                        return Observable.Return<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>>(Result<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>.Err(
                            new Failure<UserAuthService.InspectErrorKind>()
                            {
                                Error = UserAuthService.InspectErrorKind.NativeClientError,
                                Exception = new NativeClientException()
                                {
                                    ErrorCode = result.Error.errorCode,
                                    Reason = result.Error.message,
                                }
                            }));
                    }

                    // Outcomes: the server's InspectResult is returned as Ok. An API exception
                    // also becomes Ok, but with InspectResult.Ok set to false rather than an Err.
                    // Any other exception becomes an Err with NetworkUnavailable.
                    return InspectWithType(result)
                        .ToObservable()
                        .ObserveOnMainThread()
                        .Select<UserAuthService.InspectResult, IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>>(Result<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>.Ok)
                        .Catch<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>, UserAuthService.ApiException<UserAuthService.ErrorResponse>>(ex =>
                        {
                            Debug.Log($"inspect failed and got api exception, type: {type}");
                            return Observable.Return<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>>(
                                Result<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>.Ok(new UserAuthService.InspectResult
                                {
                                    Ok = false,
                                }));
                        })
                        .Catch<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>, Exception>(ex =>
                        {
                            Debug.Log(
                                $"bind failed and got unknown exception, type: {type}, e: {ex}");
                            Debug.LogException(ex);
                            return Observable.Return<IResult<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>>(
                                Result<UserAuthService.InspectResult, Failure<UserAuthService.InspectErrorKind>>.Err(
                                    new Failure<UserAuthService.InspectErrorKind>()
                                    {
                                        Error = UserAuthService.InspectErrorKind.NetworkUnavailable,
                                        Exception = ex,
                                    }));
                        });
                });

            // Deserializes the agent JSON and starts the matching inspect Task. It runs inside the
            // SelectMany selector, before the Catch operators apply.
            Task<UserAuthService.InspectResult> InspectWithType(IResult<AgentLoginResponse, SdkError> result)
            {
                switch (type)
                {
                    case UniversalSdkType.SdkTypeGpgs:
                        var loginArgGP = JsonConvert.DeserializeObject<UserAuthService.GooglePlayLoginArgs>(result.Data.Json);
                        return this.StateManager.Client.UserProfile.InspectWithGooglePlayAsync(loginArgGP);
                    case UniversalSdkType.SdkTypeApple:
                        var loginArg = JsonConvert.DeserializeObject<UserAuthService.AppleLogin>(result.Data.Json);
                        return this.StateManager.Client.UserProfile.InspectWithAppleIdAsync(loginArg);
                    default:
                        throw new Exception("login type not supported");
                }
            }
        }


        /// <summary>
        /// LoginByCredential casts server error codes straight into this enum, so these values must
        /// match the server's numbers. A code with no member, for example 10010, still casts and is
        /// logged as the bare number. NativeClientError and Cancelled are also produced locally in
        /// Login.
        /// </summary>
        public enum LoginErrorCode
        {
            UserNotExists = 0,
            Ok = 200,
            InvalidArgument = 10000,
            Unauthenticated = 10001,
            FunctionNotFound = 10002,
            UnExpectError = 10003,
            PlayerHasBeenBanned = 10004,
            NetworkUnavailable = 10005,
            Timeout = 10006,
            ServiceUnavailable = 10007,
            NativeClientError = 10008,
            Cancelled = 10009,
        }

        public class LoginGenericResult : Result<SdkState, Failure<LoginErrorCode>>
        {
        }

        /// <summary>
        /// A null Type falls back to the configured default grant type, a null AutoRenew to true,
        /// and a null Extra to an empty string.
        /// </summary>
        public class LoginOptions
        {
            public UniversalSdkType? Type { get; set; }

            public bool? AutoRenew { get; set; }

            public string Extra { get; set; } = "";
        }

        /// <summary>
        /// 账号登录
        /// </summary>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login()
        {
            // Reads the default eagerly. Login(LoginOptions) would resolve the same default if
            // Type were left null.
            var type = StateManager.Config.GetDefaultGrantTypeKey();
            return Login(new LoginOptions()
            {
                Type = type,
            });
        }

        /// <summary>
        /// 账号登录
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type)
        {
            return Login(new LoginOptions()
            {
                Type = type,
            });
        }

        /// <summary>
        /// 账号登录
        /// </summary>
        /// <param name="type"></param>
        /// <param name="extra"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type, string extra)
        {
            return Login(new LoginOptions()
            {
                Type = type,
                Extra = extra,
            });
        }

        /// <summary>
        /// 账号登录
        /// </summary>
        /// <param name="type"></param>
        /// <param name="autoRenew"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(UniversalSdkType type, bool autoRenew)
        {
            // AutoRenew only matters for phone, mail and password types, where it decides whether
            // StateManager.Renew is tried before the login window opens.
            return Login(new LoginOptions
            {
                Type = type,
                AutoRenew = autoRenew,
            });
        }


        /// <summary>
        /// 账号登录
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public IObservable<IResult<SdkState, Failure<LoginErrorCode>>> Login(LoginOptions options)
        {
            // Example: new LoginOptions { Type = SdkTypeApple } gives type SdkTypeApple, autoRenew
            // true and an empty extra. An empty LoginOptions uses the config default, and if that
            // default is Unknown the call throws before anything starts.
            var type = options.Type ?? StateManager.Config.GetDefaultGrantTypeKey();
            var autoRenew = options.AutoRenew ?? true;
            var extra = options.Extra ?? "";
            if (type == UniversalSdkType.Unknown)
            {
                throw new Exception("invalid grantType config");
            }

            var loginBlackList = new List<UniversalSdkType>();
            loginBlackList.Add(UniversalSdkType.SdkTypePhone);
            loginBlackList.Add(UniversalSdkType.SdkTypeMail);
            loginBlackList.Add(UniversalSdkType.SdkTypePassword);

            // Renew is called whenever autoRenew is true, whatever the type, but its observable is
            // only consumed in the branch below.
            var renew = autoRenew
                ? StateManager.Renew()
                : Observable.Return(false);

            if (loginBlackList.Contains(type))
            {
                return renew
                    .SelectMany(ok =>
                        {
                            // A renew that reports true ends the login at once with the current
                            // state, without showing any UI.
                            if (ok)
                            {
                                return Observable.Return<IResult<SdkState, Failure<LoginErrorCode>>>(
                                    Result<SdkState, Failure<LoginErrorCode>>.Ok(
                                        StateManager.State));
                            }
                            else
                            {
                                // Otherwise the account window opens on its password login view
                                // and the observable waits. It emits at most one value: Cancelled
                                // when a login or cloud-save view closes, or the mapped login
                                // result from the window.
                                return Observable.Create<IResult<SdkState, Failure<LoginErrorCode>>>(
                                    (observer) =>
                                    {
                                        // Both close listeners and the login-result listener are
                                        // removed together, so whichever view closes first ends the
                                        // wait.
                                        void OnClose()
                                        {
                                            EventSystem.RemoveListener(
                                                NewUIEventEnum.CloseCloudSaveView,
                                                OnClose);
                                            EventSystem.RemoveListener(
                                                NewUIEventEnum.CloseLoginView,
                                                OnClose);
                                            SdkEvents.LoginResultAction -= LoginResultAction;

                                            observer.OnNext(
                                                Result<SdkState, Failure<LoginErrorCode>>
                                                    .Err(new Failure<LoginErrorCode>()
                                                    {
                                                        Error = LoginErrorCode.Cancelled,
                                                    }));
                                            observer.OnCompleted();
                                        }

                                        EventSystem.AddListener(NewUIEventEnum.CloseCloudSaveView,
                                            OnClose);
                                        EventSystem.AddListener(NewUIEventEnum.CloseLoginView, OnClose);

                                        void LoginResultAction(
                                            IResult<AccountSuccessResult, Failure<AccountFailResult>>
                                                loginResult)
                                        {
                                            // Detaches itself and the close listeners before
                                            // emitting, so a later login result or close from the
                                            // window is not pushed into a completed observer.
                                            SdkEvents.LoginResultAction -= LoginResultAction;
                                            EventSystem.RemoveListener(NewUIEventEnum.CloseCloudSaveView, OnClose);
                                            EventSystem.RemoveListener(NewUIEventEnum.CloseLoginView, OnClose);

                                            // Any failure from the window is reported as
                                            // InvalidArgument, and the window's own failure
                                            // details are not passed on.
                                            observer.OnNext(loginResult.IsOk()
                                                ? Result<SdkState, Failure<LoginErrorCode>>.Ok(
                                                    StateManager.State)
                                                : Result<SdkState, Failure<LoginErrorCode>>.Err(
                                                    new Failure<LoginErrorCode>()
                                                    {
                                                        Error = LoginErrorCode.InvalidArgument,
                                                    }));
                                            observer.OnCompleted();
                                        }

                                        // All listeners are attached before the window is shown,
                                        // so a result or close raised while showing still reaches
                                        // them.
                                        SdkEvents.LoginResultAction += LoginResultAction;

                                        var window = AccountSdkUIFacade.GetAccountSdkUIFacade();
                                        window.ShowView();
                                        window.ShowPasswordLoginUI();
                                        return Disposable.Empty;
                                    });
                            }
                        }
                    );
            }

            // SdkTypeEmp throws at call time, after Renew may already have been called.
            if (type == UniversalSdkType.SdkTypeEmp) throw new NotImplementedException();

            return AgentLogin(type, extra)
                .SelectMany(result =>
                {
                    // On an agent failure, the event stream gets an AccountFailResult with
                    // NativeClientError as its code plus the agent's code and message. The caller
                    // gets a matching Failure holding a NativeClientException.
                    if (!result.IsOk())
                    {
                        Debug.Log($"login failed, native error: {result.Error.errorCode}");

                        // Int32.Parse requires the agent's errorCode to be a decimal integer
                        // string. Otherwise the FormatException escapes the selector and ends the
                        // stream with an error instead of a Failure.
                        AccountStateManager.Instance.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                        {
                            Error = new AccountFailResult(type, false, (int)LoginErrorCode.NativeClientError, string.Empty, Int32.Parse(result.Error.errorCode), result.Error.message),
                        }));
                        return Observable.Return<IResult<SdkState, Failure<LoginErrorCode>>>(
                            Result<SdkState, Failure<LoginErrorCode>>.Err(new Failure<LoginErrorCode>()
                            {
                                Error = LoginErrorCode.NativeClientError,
                                Exception = new NativeClientException()
                                {
                                    ErrorCode = result.Error.errorCode,
                                    Reason = result.Error.message,
                                },
                            }));
                    }

                    Debug.Log($"send login request, type: {type}");
                    Debug.Log("send login request");

                    // Unwrap is reached only when result.IsOk() is true, so Json comes from
                    // AgentLogin's success branch. The Do step reports the outcome to the state
                    // manager's events before the caller receives it.
                    return LoginByCredential(type, result.Unwrap().Json)
                        .Do(loginResult =>
                        {
                            if (loginResult.IsOk())
                            {
                                StateManager.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(new AccountSuccessResult(type,false)));
                                return;
                            }
                            
                            // Server errors carry the server's own code and message into
                            // AccountFailResult. Any other failure is reported with the
                            // Unauthenticated code, matching what LoginByCredential returns for
                            // it.
                            var ex = loginResult.Error.Exception as UserAuthService.ApiException<UserAuthService.ErrorResponse>;
                            if (ex != null)
                            {
                                StateManager.Events.OnLoginResultAction(
                                    Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                                        new Failure<AccountFailResult>()
                                        {
                                            Error = new AccountFailResult(type, false, ex.Result.Error,
                                                ex.Result.Msg),
                                            Exception = ex
                                        }));
                                return;
                            }
                            // unknown error
                            AccountStateManager.Instance.Events.OnLoginResultAction(
                                Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                                    new Failure<AccountFailResult>()
                                    {
                                        Error = new AccountFailResult(type, false,
                                            (int)LoginErrorCode.Unauthenticated, "unknown exception"),
                                        Exception = loginResult.Error.Exception,
                                    }));
                        });
                });
        }

        /// <summary>
        /// Sends the credential to the user-auth service, records the session, confirms success to
        /// the native hub and maps errors to LoginErrorCode. Both Login and the switch-user handler
        /// in the constructor use it.
        /// </summary>
        private IObservable<IResult<SdkState, Failure<LoginErrorCode>>> LoginByCredential(UniversalSdkType type, string credential)
        {
            return StateManager.Client.UserAuth.LoginAsync(new UserAuthService.LoginArgs
            {
                LoginType = type,
                Credential = credential,
            })
                .ToObservable()
                .ObserveOnMainThread()
                .Select<UserAuthService.LoginReply, IResult<SdkState, Failure<LoginErrorCode>>>(resp =>
                {
                    // ObserveOnMainThread above puts this state update and the hub calls on
                    // Unity's main thread.
                    Debug.Log($"login success, type: {type}");
                    // The session is recorded before the hub is told, so State already holds the
                    // login when callLoginConfirmSuccess runs.
                    StateManager.Login(type, resp);
                    var core = StateManager.Core;
                    // With a native user, its id and name go to the hub, and its Extra (or an
                    // empty string if Extra is null) goes with the confirmation. Without a native
                    // user, only an empty confirmation is sent.
                    if (resp.NativeUser != null)
                    {
                        core.AgentAdaptor.AgentHub.userInfo.SetUserId(resp.NativeUser.Id);
                        core.AgentAdaptor.AgentHub.userInfo.SetUserName(resp.NativeUser.Name);
                        core.AgentAdaptor.AgentHub.Account.callLoginConfirmSuccess(resp.NativeUser.Extra ?? "");
                    }
                    else
                    {
                        core.AgentAdaptor.AgentHub.Account.callLoginConfirmSuccess("");
                    }
                 
                    return Result<SdkState, Failure<LoginErrorCode>>.Ok(StateManager.State);
                })
                .Catch<IResult<SdkState, Failure<LoginErrorCode>>, UserAuthService.ApiException<UserAuthService.ErrorResponse>>(ex =>
                {
                    // Example: a server error of 10004 becomes LoginErrorCode.PlayerHasBeenBanned.
                    // Because these Catch operators sit after the Select, an exception thrown
                    // while recording the session is caught by the next handler and reported as
                    // Unauthenticated.
                    Debug.Log(
                        $"login failed and got api exception, type: {type}, error: {(LoginErrorCode)ex.Result.Error}");
                    return Observable.Return<IResult<SdkState, Failure<LoginErrorCode>>>(Result<SdkState, Failure<LoginErrorCode>>.Err(
                        new Failure<LoginErrorCode>()
                        {
                            Error = (LoginErrorCode)ex.Result.Error,
                            Exception = ex,
                        }));
                })
                .Catch<IResult<SdkState, Failure<LoginErrorCode>>, Exception>(ex =>
                {
                    Debug.Log(
                        $"login failed and got unknown exception, type: {type}, e: {ex}");
                    Debug.LogException(ex);
                    return Observable.Return<IResult<SdkState, Failure<LoginErrorCode>>>(
                        Result<SdkState, Failure<LoginErrorCode>>.Err(new Failure<LoginErrorCode>()
                        {
                            Error = LoginErrorCode.Unauthenticated,
                            Exception = ex,
                        }));
                });
        }


        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="onLogout"></param>
        public void Logout(Action onLogout = null)
        {
            var tip = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/I_mul_tip6", "警告");
            var content =
                Singleton<Localization>.Instance.GetNetLocalization("cloudsave/confirm_logout", "确定退出登录？");
            // The dialog is parented to the canvas root stored in the constructor. Only an agree
            // action is passed, so onLogout runs after AccountSdkController.ExternalLogout and
            // only when the player confirms.
            CommonUiUtil.ShowDialogWindow(AccountSdkController.ShowLoadingTransformParent, tip, content,
                () =>
                {
                    AccountSdkController.ExternalLogout();
                    if (onLogout != null)
                    {
                        onLogout();
                    }
                });
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        /// <param name="languageStr"></param>
        public void SwitchLanguage(SystemLanguage languageStr)
        {
            SwitchLanguage(languageStr.ToString());
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        /// <param name="languageStr"></param>
        public void SwitchLanguage(string languageStr)
        {
            // Example: SystemLanguage.ChineseSimplified arrives as "ChineseSimplified" and is
            // renamed "Chinese" before the lookup.
            if (languageStr == "ChineseSimplified")
            {
                languageStr = "Chinese";
            }

            // If I2 has no such language, the device language name is used instead, yet GameLang
            // still receives the requested name, so the two can differ.
            LocalizationManager.CurrentLanguage = LocalizationManager.HasLanguage(languageStr, true, true, true) ? languageStr : Application.systemLanguage.ToString();
            // Null until Bootstrap assigns it.
            if (StateManager != null)
            {
                StateManager.Core.Context.GameLang = languageStr;
            }
        }

        /// <summary>
        /// 打开登录界面
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowUiView()
        {
            // Each UI method fetches the facade again and returns this, so calls can be chained,
            // for example sdk.ShowUiView().HideUIRightBottom().
            AccountSdkUIFacade.GetAccountSdkUIFacade().ShowView();
            return this;
        }


        /// <summary>
        /// 打开用户数据界面
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowAccountData()
        {
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
            return this;
        }

        /// <summary>
        /// 打开云存档界面
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowCloudInfo()
        {
            // Alias that forwards to ShowCloudSaveInfo.
            return ShowCloudSaveInfo();
        }

        /// <summary>
        /// 打开云存档界面
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowCloudSaveInfo()
        {
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickInfoBtn();
            return this;
        }

        /// <summary>
        /// 隐藏右下角图标
        /// </summary>
        /// <returns></returns>
        public AccountSdk HideUIRightBottom()
        {
            AccountSdkUIFacade.GetAccountSdkUIFacade().HideRightBottom();
            return this;
        }

        /// <summary>
        /// 显示右下角图标
        /// </summary>
        /// <returns></returns>
        public AccountSdk ShowUIRightBottom()
        {
            AccountSdkUIFacade.GetAccountSdkUIFacade().ShowRightBottom();
            return this;
        }

        /// <summary>
        /// 隐藏登录界面
        /// </summary>
        /// <returns></returns>
        public AccountSdk HideUiView()
        {
            AccountSdkUIFacade.GetAccountSdkUIFacade().HideView();
            return this;
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMsg(string msg)
        {
            // Uses the same canvas parent as Logout's dialog.
            CommonUiUtil.ShowMsg(AccountSdkController.ShowLoadingTransformParent, msg);
        }
    }
}
