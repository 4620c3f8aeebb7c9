/*
 * Holds the SDK's account session. Login and both logouts keep three things in step: the in-memory
 * state, the persisted cache and the token on the core context. The constructor reads the password
 * grant type from the game configuration to set up the login and register panels, then restores a
 * cached session and its token. Renew refreshes the profile using the stored token and reports the
 * outcome through SdkEvents. The Accept methods answer which account types the configured grant
 * types allow.
 */
using System;
using System.Linq;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using CoreKit.Config;
using UniRx;

namespace BraroNia.Services.Accounts.Sdk
{
    using UnityEngine;

    public class AccountStateManager : Singleton<AccountStateManager>
    {
        /// <summary>
        /// Generated service clients built from the same core; Renew uses the profile client for
        /// its request.
        /// </summary>
        public APIsClient Client;
        public BraroNiaServiceCore Core;
        /// <summary>
        /// Persistent store keyed by the game config Id. The constructor reads it back, Login
        /// writes it, and both logouts clear it.
        /// </summary>
        public SdkCache Cache;

        public static AccountStateManager Instance;

        public AccountStateManager(BraroNiaServiceCore core, GameConfig config)
        {
            Core = core;
            // Config has to be assigned before the grant type lookup below, which reads it.
            Config = config;
            Client = new APIsClient(core);
            Cache = new SdkCache(config.Id);
            var grantType = Config.Distro.GrantTypes.GetPasswordAuth();
            // With no password grant type configured, the view settings below are left as SdkState
            // sets them.
            if (grantType != null)
            {
                // Only an Email-only login opens the e-mail panel; Phone and Mixed both open the
                // account panel.
                State.View.LoginPlaneType = grantType.AllowLogin switch
                {
                    PasswordAuthAccountType.Email => LoginPlaneType.EmailOnly,
                    _ => LoginPlaneType.PhoneOrEmail
                };

                // Any register account type other than Phone, including Mixed, opens the e-mail
                // register panel.
                State.View.RegisterPlaneType = grantType.AllowRegister.AccountType switch
                {
                    PasswordAuthAccountType.Phone => RegisterPlaneType.Phone,
                    _ => RegisterPlaneType.Email
                };
                // if it's specify forced login account 
                if (grantType.ForceLogin)
                {
                    State.View.Closable = false;
                }
            }
            // State can be used here because field initializers run before the constructor body,
            // even though the State field is declared further down.
            State.UniqueId = Core.Context.UniqueId;
            var cache = Cache.GetSdkStateCache();
            // A cached session is restored even without a token. The token is pushed to the core
            // context only when it is non-empty, so an empty cached value does not overwrite a
            // token already there.
            if (cache != null && cache.Session != null)
            {
                State.Session = cache.Session;
                if (!string.IsNullOrEmpty(cache.Session.Token))
                {
                    Core.Context.Token = State.Session.Token;
                }
            }

            Debug.Log("AccountStateManager initialized");
        }

        public SdkState State = new SdkState();
        public SdkEvents Events = new SdkEvents();
        public readonly GameConfig Config;

        /// <summary>
        /// True only for LoggedIn. Login and a successful Renew set that status; Logout and
        /// ExternalLogout reset it to UnLogin.
        /// </summary>
        public bool HasLoggedIn => State.Status == LoginStatus.LoggedIn;

        /// <summary>
        /// Convenience overload: wraps the sign-in source in a GrantInfo and delegates to the main
        /// Login.
        /// </summary>
        public void Login(UniversalSdkType loginBy, BraroNia.Services.UserAuthService.LoginReply reply)
        {
            Debug.Log("call AccountStateManager.Login reply.NativeUser is null: " + (reply.NativeUser == null));
            Login(reply, new GrantInfo { LoginBy = loginBy });
        }

        public void Login(BraroNia.Services.UserAuthService.LoginReply reply, GrantInfo grantInfo)
        {
            Debug.Log("call AccountStateManager.Login reply.NativeUser is null: " + (reply.NativeUser == null));
            State.Status = LoginStatus.LoggedIn;
            State.User = User.From(reply);
            State.Session = Session.From(reply.Session);
            // LoginBy is set after Session.From builds the session. The token handed to the core
            // context and the cached copy therefore both come from the finished session, including
            // its sign-in source.
            State.Session.LoginBy = grantInfo.LoginBy;
            Core.Context.Token = State.Session.Token;
            Cache.SaveSdkStateCache(new SdkStateCache
            {
                User = State.User,
                Session = State.Session
            });
        }

        /// <summary>
        /// Full sign-out: resets state, empties the token, raises LogoutAction and only then clears
        /// the cache, so handlers run while the cached session is still stored.
        /// </summary>
        public void Logout()
        {
            State.User = new User();
            State.Session = new Session()
            {
                LoginBy = UniversalSdkType.Unknown
            };
            State.Status = LoginStatus.UnLogin;
            Core.Context.Token = "";
            Events.OnLogoutAction(true);
            Cache.ClearSdkStateCache();
        }

        /// <summary>
        /// Same reset as Logout but without raising LogoutAction.
        /// </summary>
        public void ExternalLogout()
        {
            State.User = new User();
            State.Session = new Session()
            {
                LoginBy = UniversalSdkType.Unknown
            };
            State.Status = LoginStatus.UnLogin;
            Core.Context.Token = "";
            Cache.ClearSdkStateCache();
        }

        public IObservable<bool> Renew()
        {
            // Emits false at once, with no request, when no token is cached. The check reads the
            // persisted cache rather than State.
            if (string.IsNullOrEmpty(Cache.GetSdkStateCache()?.Session?.Token))
            {
                return Observable.Return(false);
            }

            // The reply is handled on the Unity main thread, so State and event handlers are
            // touched there. Success sets LoggedIn and raises both a renew and a login success
            // event, each tagged with the session's stored sign-in source.
            return Client.UserProfile.GetUserProfileAsync(new BraroNia.Services.UserAuthService.GetUserProfileWhereInput
                {
                    GrantTypes = Config.GetAllGrantTypeKey(),
                })
                .ToObservable().ObserveOnMainThread().Select(reply =>
                {
                    State.User = User.From(reply.User, reply.Player, reply.LegacyGateway);
                    Debug.Log("[nativeUserInfo] refresh user profile, nativeUser is null");
                    State.Status = LoginStatus.LoggedIn;
                    Events.OnRenewResultAction(Result<AccountSuccessResult,
                        Failure<AccountFailResult>>.Ok(new AccountSuccessResult(State.Session.LoginBy, true)));
                    Events.OnLoginResultAction(Result<AccountSuccessResult,
                        Failure<AccountFailResult>>.Ok(new AccountSuccessResult(State.Session.LoginBy, true)));
                    return true;
                })
                .Timeout(TimeSpan.FromSeconds(10))
                .Catch((BraroNia.Services.UserAuthService.ApiException<BraroNia.Services.UserAuthService.ErrorResponse> ex) =>
                {
                    // PlayerHasBeenBanned marks the user as banned; the login status is left
                    // unchanged.
                    if (ex.Result.Error == (int)GenericErrCode.PlayerHasBeenBanned)
                    {
                        State.User.Banned = true;
                    }
                    // A server error is reported with the server's code and message as a renew
                    // failure only. No login event is raised, and returning false ends the stream
                    // without an error.
                    Events.OnRenewResultAction(Result<AccountSuccessResult,
                        Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>
                    {
                        Error = new AccountFailResult(State.Session.LoginBy, true, ex.Result.Error, ex.Result.Msg),
                        Exception = ex,
                    }));

                    return Observable.Return(false);
                })
                .Catch((Exception ex) =>
                {
                    // Every other error lands here, including the TimeoutException from the 10
                    // second limit, because the typed ApiException handler above catches only its
                    // own type. It is reported with code 0 and an empty message.
                    Debug.LogError(ex);
                    Events.OnRenewResultAction(Result<AccountSuccessResult,
                        Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>
                    {
                        Error = new AccountFailResult(State.Session.LoginBy, true, 0, string.Empty),
                        Exception = ex,
                    }));

                    return Observable.Return(false);
                });
        }

        // Check port to know if support this type (login type)
        // LoginType.Password will check AllowLogin of PasswordAuthGrantType
        public bool AcceptLoginType(UniversalSdkType accountType)
        {
            // Any type other than Phone and Email is accepted when a grant type's Type string
            // equals the enum member's name exactly.
            if (accountType != UniversalSdkType.Phone && accountType != UniversalSdkType.Email)
            {
                return Config.Distro.GrantTypes.Any(a => a.Type == accountType.ToString());
            }

            // Phone and Email depend on the grant type named Password. Without one, or without an
            // AllowLogin value, the result is false.
            var grantType = (PasswordAuthGrantType)Config.Distro.GrantTypes
                .Find(grantType => grantType.Type == "Password");

            if (grantType?.AllowLogin != null)
            {
                switch (grantType.AllowLogin)
                {
                    case PasswordAuthAccountType.Mixed:
                        return true;
                    case PasswordAuthAccountType.Email:
                        return accountType == UniversalSdkType.Email;
                    case PasswordAuthAccountType.Phone:
                        return accountType == UniversalSdkType.Phone;
                }
            }

            // Also reached for an AllowLogin value outside the three handled cases.
            return false;
        }

        // Check port to know if support this type (register type)
        public bool AcceptRegisterType(UniversalSdkType accountType)
        {
            // 如果为 Password 登录方式, 在判断 allowRegister 是什么类型
            if (accountType != UniversalSdkType.Phone && accountType != UniversalSdkType.Email)
            {
                return Config.Distro.GrantTypes.Any(a => a.Type == accountType.ToString());
            }

            var grantType = (PasswordAuthGrantType)Config.Distro.GrantTypes
                .Find(grantType => grantType.Type == "Password");
            // With no Password grant type the null-conditional yields null, and the switch falls
            // to default, refusing both Phone and Email.
            switch (grantType?.AllowRegister.AccountType)
            {
                case PasswordAuthAccountType.Mixed:
                    return true;
                case PasswordAuthAccountType.Email:
                    return accountType == UniversalSdkType.Email;
                case PasswordAuthAccountType.Phone:
                    return accountType == UniversalSdkType.Phone;
                default:
                    return false;
            }
        }

        public bool OnlyLoginByOAuth()
        {
            // True when no grant type is named Password, which by All's semantics includes an
            // empty grant type list.
            return Config.Distro.GrantTypes.All(grantType => grantType.Type != "Password");
        }

        // Match account type by Account
        public UniversalSdkType MatchAccountTypeByAccount(string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return UniversalSdkType.Unknown;
            }

            // Email is tested before phone, so an account matching both patterns is classified as
            // Email.
            if (RegexUtil.IsEmail(account))
            {
                return UniversalSdkType.Email;
            }

            if (RegexUtil.IsPhoneNumber(account))
            {
                return UniversalSdkType.Phone;
            }

            return UniversalSdkType.Unknown;
        }
    }
}
