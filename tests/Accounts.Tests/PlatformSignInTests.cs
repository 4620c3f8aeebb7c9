/*
 * Drives AccountSdk's platform login, bind, inspect, platform user switch, logout and renew
 * through AgentHub. SignInPlatformUser, SignOutPlatformUser and SwitchPlatformUser set what each
 * account agent answers. Tests check the SDK state, the core context token, the state cache, the
 * calls each agent records and the SdkEvents raised. Observables are awaited synchronously with
 * Wait, which fails after 10 seconds. Static event handlers go through Listen, which adds an undo
 * action that each finally block runs to detach them. Platform ids come from NewId so tests don't
 * collide on the shared server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using CoreKit.Agent;
using CoreKit.Config;
using UniRx;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>Platform sign-in, binding, inspect, user switch, logout and renew through the agent stand-ins.</summary>
    public class PlatformSignInTests
    {
        private static AgentHub Hub => AgentHub.Instance;

        /// <summary>
        /// Blocks the test thread. A timeout fails with the message below, and Result rethrows the
        /// error of a faulted observable as an AggregateException.
        /// </summary>
        private static T Wait<T>(IObservable<T> source)
        {
            var task = source.ToTask();
            Assert.True(task.Wait(10000), "no result within 10 s");
            return task.Result;
        }

        /// <summary>
        /// "p" plus the first 12 hex digits of a new GUID.
        /// </summary>
        private static string NewId() => "p" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>Signs a new platform user of that type in and logs the SDK in with it.</summary>
        private static User PlatformLogin(AccountSdk sdk, UniversalSdkType type, string id = null)
        {
            // Without an id, a new platform identity is used, which gives a new account.
            Hub.SignInPlatformUser(type, id ?? NewId(), "Player");
            Assert.True(Wait(sdk.Login(type)).IsOk());
            return sdk.StateManager.State.User;
        }

        private static List<T> Listen<T>(Action<Action<T>> add, Action<Action<T>> remove, List<Action> undo)
        {
            // Handlers may run on other threads, so they add under a lock on the list, and tests
            // read it under the same lock.
            var seen = new List<T>();
            Action<T> handler = r =>
            {
                lock (seen) seen.Add(r);
            };
            add(handler);
            // The remove action is queued only after the handler is attached, so undo detaches
            // exactly what was added.
            undo.Add(() => remove(handler));
            return seen;
        }

        [Fact]
        public void PlatformLoginSignsInConfirmsTheAgentAndReusesTheIdentitysAccount()
        {
            var sdk = TestHost.Bootstrap();
            var undo = new List<Action>();
            var events = Listen<IResult<AccountSuccessResult, Failure<AccountFailResult>>>(
                h => SdkEvents.LoginResultAction += h, h => SdkEvents.LoginResultAction -= h, undo);
            try
            {
                var google = NewId();
                Hub.SignInPlatformUser(UniversalSdkType.Google, google, "Gina");
                Assert.True(Wait(sdk.Login(UniversalSdkType.SdkTypeGpgs, "from-test")).IsOk());

                var state = sdk.StateManager.State;
                Assert.Equal(LoginStatus.LoggedIn, state.Status);
                Assert.Equal(UniversalSdkType.Google, state.Session.LoginBy);
                Assert.Equal(google, state.User.GooglePlay.OpenId);
                Assert.False(string.IsNullOrEmpty(state.Session.Token));
                // One token in three places: the state, the core context and the persisted state
                // cache.
                Assert.Equal(state.Session.Token, sdk.StateManager.Core.Context.Token);
                Assert.Equal(state.Session.Token, sdk.StateManager.Cache.GetSdkStateCache().Session.Token);
                var agent = Hub.GetAccountAgent(UniversalSdkType.Google);
                lock (agent.LoginCalls) Assert.Equal("from-test", agent.LoginCalls.Last());
                // The agent's login confirmation carries the user's NativeUserInfo.Extra, which
                // contains the account id.
                Assert.Contains(state.User.Id.ToString(), agent.LastLoginConfirmSuccess);
                Assert.Equal(state.User.NativeUserInfo.Extra, agent.LastLoginConfirmSuccess);
                Assert.Equal(google, Hub.userInfo.UserId);
                Assert.Equal("Gina", Hub.userInfo.UserName);
                lock (events)
                {
                    Assert.True(events.Last().IsOk());
                    Assert.Equal(UniversalSdkType.Google, events.Last().Data.SdkType);
                }

                var googleAccount = state.User.Id;
                var apple = NewId();
                Hub.SignInPlatformUser(UniversalSdkType.Apple, apple, "Ada");
                // The LoginOptions overload behaves like the type overload and gives the Apple
                // identity a separate account.
                Assert.True(Wait(sdk.Login(new AccountSdk.LoginOptions { Type = UniversalSdkType.SdkTypeApple })).IsOk());
                Assert.Equal(apple, sdk.StateManager.State.User.Apple.Sub);
                Assert.NotEqual(googleAccount, sdk.StateManager.State.User.Id);
                Assert.Equal(UniversalSdkType.Apple, sdk.StateManager.State.Session.LoginBy);
                Assert.Equal(sdk.StateManager.State.User.NativeUserInfo.Extra,
                    Hub.GetAccountAgent(UniversalSdkType.Apple).LastLoginConfirmSuccess);

                // Login() takes the config's default grant type; the known identity gets its own account.
                var config = new GameConfig { Id = "tests" };
                config.Distro.GrantTypes.Add(new GrantType { Type = "Google" });
                // A second SDK on a config whose default grant is Google. The hub still has the
                // first Google id signed in, so Login() finds the account created above.
                var googleSdk = TestHost.Bootstrap(config);
                Assert.True(Wait(googleSdk.Login()).IsOk());
                Assert.Equal(googleAccount, googleSdk.StateManager.State.User.Id);
            }
            finally
            {
                undo.ForEach(a => a());
            }
        }

        [Fact]
        public void PlatformLoginFailsWithTheAgentsErrorOrTheServicesCode()
        {
            var sdk = TestHost.Bootstrap();
            var undo = new List<Action>();
            var events = Listen<IResult<AccountSuccessResult, Failure<AccountFailResult>>>(
                h => SdkEvents.LoginResultAction += h, h => SdkEvents.LoginResultAction -= h, undo);
            try
            {
                // No Apple user is signed in, so the agent's login fails before the service is
                // reached.
                Hub.SignOutPlatformUser(UniversalSdkType.Apple);
                var noUser = Wait(sdk.Login(UniversalSdkType.Apple));
                Assert.Equal(AccountSdk.LoginErrorCode.NativeClientError, noUser.Error.Error);
                var native = Assert.IsType<AccountSdk.NativeClientException>(noUser.Error.Exception);
                Assert.Equal(SdkAgent.NotSignedInErrorCode, native.ErrorCode);
                Assert.Contains("Apple", native.Reason);
                // The failed login leaves the status UnLogin.
                Assert.Equal(LoginStatus.UnLogin, sdk.StateManager.State.Status);
                lock (events)
                {
                    var failed = events.Last().Error.Error;
                    // In the event, ErrCode is the SDK's error code as an int, OriginErrCode is
                    // the agent's code parsed as an int, and OriginErrMsg is its reason.
                    Assert.Equal((int)AccountSdk.LoginErrorCode.NativeClientError, failed.ErrCode);
                    Assert.Equal(int.Parse(SdkAgent.NotSignedInErrorCode), failed.OriginErrCode);
                    Assert.Equal(native.Reason, failed.OriginErrMsg);
                }

                var user = PlatformLogin(sdk, UniversalSdkType.Google);
                // Banning the account that holds the Google identity makes the next Google login
                // fail as PlayerHasBeenBanned.
                TestHost.Server.Ban(user.Id);
                var banned = Wait(sdk.Login(UniversalSdkType.Google));
                Assert.Equal(AccountSdk.LoginErrorCode.PlayerHasBeenBanned, banned.Error.Error);
                lock (events)
                {
                    Assert.False(events.Last().IsOk());
                    Assert.Equal((int)AccountSdk.LoginErrorCode.PlayerHasBeenBanned, events.Last().Error.Error.ErrCode);
                }
            }
            finally
            {
                undo.ForEach(a => a());
            }
        }

        [Fact]
        public void PlatformLoginWaitsForItsOwnAgentWhileAnotherAgentAnswers()
        {
            var sdk = TestHost.Bootstrap();
            Hub.SignInPlatformUser(UniversalSdkType.Google, NewId(), "Gina");
            var onLogin = Hub.Callback.onLogin?.GetInvocationList().Length ?? 0;
            var onLoginFail = Hub.Callback.onLoginFail?.GetInvocationList().Length ?? 0;
            var apple = Hub.GetAccountAgent(UniversalSdkType.Apple);

            var login = sdk.Login(UniversalSdkType.SdkTypeGpgs).ToTask();
            // The Apple agent fails and then succeeds while a Google login is pending. The login
            // ignores both and completes with the Google agent's answer.
            Hub.Callback.onLoginFail(new SdkError { errorCode = SdkAgent.NotSignedInErrorCode, message = "Apple" }, apple);
            Hub.Callback.onLogin("{}", apple);

            Assert.True(login.Wait(10000), "no result within 10 s");
            Assert.True(login.Result.IsOk());
            Assert.Equal(onLogin, Hub.Callback.onLogin?.GetInvocationList().Length ?? 0);
            Assert.Equal(onLoginFail, Hub.Callback.onLoginFail?.GetInvocationList().Length ?? 0);
        }

        [Fact]
        public void BindAddsGooglePlayAndAppleToTheSignedInAccount()
        {
            var sdk = TestHost.Bootstrap();
            var account = TestHost.NewAccount();
            // The test is synchronous, so the login task is blocked on.
            Assert.True(AccountSdkController.EmailOrPhoneLogin(account, "Passw0rd1").GetAwaiter().GetResult().Item1);
            var google = NewId();
            var apple = NewId();
            Hub.SignInPlatformUser(UniversalSdkType.Google, google, "G");
            Hub.SignInPlatformUser(UniversalSdkType.Apple, apple, "A");

            Assert.True(Wait(sdk.Bind(UniversalSdkType.SdkTypeGpgs)).IsOk());
            Assert.True(Wait(sdk.Bind(UniversalSdkType.SdkTypeApple)).IsOk());

            var user = sdk.StateManager.State.User;
            Assert.Equal(google, user.GooglePlay.OpenId);
            Assert.Equal(apple, user.Apple.Sub);
            Assert.Equal(account, user.Email);
            // Both identities are recorded on the server account as well as in the SDK state.
            Assert.Equal(google, TestHost.Server.FindAccount(account).GooglePlayId);
            Assert.Equal(apple, TestHost.Server.FindAccount(account).AppleId);
        }

        [Fact]
        public void BindRefusesAHeldIdentityANativeFailureAndTypesItCannotBind()
        {
            var sdk = TestHost.Bootstrap();
            var held = NewId();
            PlatformLogin(sdk, UniversalSdkType.Google, held);
            // Logging in with Apple moves the SDK to a second account, while the Google identity
            // stays held by the first.
            PlatformLogin(sdk, UniversalSdkType.Apple);

            // Binding a platform identity another account holds gives AlreadyExists and leaves the
            // user unchanged.
            var refused = Wait(sdk.Bind(UniversalSdkType.SdkTypeGpgs));
            Assert.Equal(AccountSdk.BindErrorKind.AlreadyExists, refused.Error.Error);
            Assert.Null(sdk.StateManager.State.User.GooglePlay);

            Hub.SignOutPlatformUser(UniversalSdkType.Google);
            var noUser = Wait(sdk.Bind(UniversalSdkType.SdkTypeGpgs));
            Assert.Equal(AccountSdk.BindErrorKind.NativeClientError, noUser.Error.Error);
            // A signed-out platform user gives NativeClientError, carrying the agent's
            // not-signed-in code.
            Assert.Equal(SdkAgent.NotSignedInErrorCode, ((AccountSdk.NativeClientException)noUser.Error.Exception).ErrorCode);

            foreach (var type in new[] { UniversalSdkType.SdkTypePhone, UniversalSdkType.SdkTypeMail, UniversalSdkType.SdkTypePassword, UniversalSdkType.SdkTypeEmp })
            {
                // For these types Bind throws when it is called, not through the returned
                // observable.
                Assert.Throws<NotImplementedException>(() => sdk.Bind(type));
            }
        }

        [Fact]
        public void BindWhileSignedOutIsRefusedAsUnauthenticated()
        {
            var sdk = TestHost.Bootstrap();
            Hub.SignInPlatformUser(UniversalSdkType.Google, NewId(), "G");

            // No account is logged in, so the service refuses the bind and the SDK reports
            // Unauthenticated with the service's ApiException.
            var refused = Wait(sdk.Bind(UniversalSdkType.SdkTypeGpgs));
            Assert.Equal(AccountSdk.BindErrorKind.Unauthenticated, refused.Error.Error);
            Assert.IsType<BraroNia.Services.UserAuthService.ApiException<BraroNia.Services.UserAuthService.ErrorResponse>>(refused.Error.Exception);
        }

        [Fact]
        public void InspectTellsWhetherAnAccountHoldsTheIdentity()
        {
            var sdk = TestHost.Bootstrap();
            PlatformLogin(sdk, UniversalSdkType.Google);
            var known = Wait(sdk.Inspect(UniversalSdkType.SdkTypeGpgs));
            Assert.True(known.IsOk());
            Assert.True(known.Data.Ok);

            Hub.SignInPlatformUser(UniversalSdkType.Google, NewId(), "Unknown");
            var unknown = Wait(sdk.Inspect(UniversalSdkType.SdkTypeGpgs));
            // An identity no account holds is still a successful result, with Data.Ok false.
            Assert.True(unknown.IsOk());
            Assert.False(unknown.Data.Ok);

            PlatformLogin(sdk, UniversalSdkType.Apple);
            Assert.True(Wait(sdk.Inspect(UniversalSdkType.SdkTypeApple)).Data.Ok);

            // GpgsV2 throws from Inspect itself.
            Assert.Throws<Exception>(() => sdk.Inspect(UniversalSdkType.SdkTypeGpgsV2));
        }

        [Fact]
        public void PlatformUserSwitchSignsInAgainOrLogsOutOnRefusal()
        {
            var sdk = TestHost.Bootstrap(TestHost.PasswordConfig());
            var all = Hub.Callback.onSwitchUser;
            var undo = new List<Action> { () => Hub.Callback.onSwitchUser = all };
            // A game bootstraps once; the earlier tests' SDKs listen too, so only this SDK's (the newest) handler stays.
            Hub.Callback.onSwitchUser = (Action<string, SdkAgent>)all.GetInvocationList().Last();
            var changes = Listen<IResult<SdkState, Failure<AccountSdk.LoginErrorCode>>>(
                h => SdkEvents.OnAccountChange += h, h => SdkEvents.OnAccountChange -= h, undo);
            try
            {
                var first = PlatformLogin(sdk, UniversalSdkType.Google).Id;
                var next = NewId();
                // The platform switches to a new identity, which signs the SDK in again under a
                // new account and raises one account change.
                Hub.SwitchPlatformUser(UniversalSdkType.SdkTypeGpgsV2, next, "Second");
                Assert.True(TestHost.WaitUntil(() => { lock (changes) return changes.Count == 1; }));
                Assert.True(changes[0].IsOk());
                var state = sdk.StateManager.State;
                Assert.Equal(LoginStatus.LoggedIn, state.Status);
                Assert.Equal(UniversalSdkType.SdkTypeGpgsV2, state.Session.LoginBy);
                Assert.Equal(next, state.User.GooglePlay.OpenId);
                Assert.NotEqual(first, state.User.Id);
                Assert.Equal(next, Hub.userInfo.UserId);

                // A refused switch: the account holding the new identity is banned.
                TestHost.Server.Ban(state.User.Id);
                // Logs in with Google under another new identity, so the banned account is not the
                // current one when the switch happens.
                PlatformLogin(sdk, UniversalSdkType.Google);
                var google = Hub.GetAccountAgent(UniversalSdkType.Google);
                var logouts = google.LogoutCount;
                // The switch back to the banned identity is refused.
                Hub.SwitchPlatformUser(UniversalSdkType.SdkTypeGpgsV2, next, "Second");
                Assert.True(TestHost.WaitUntil(() => { lock (changes) return changes.Count == 2; }));
                Assert.Equal(AccountSdk.LoginErrorCode.PlayerHasBeenBanned, changes[1].Error.Error);
                Assert.Equal(LoginStatus.UnLogin, sdk.StateManager.State.Status);
                // A refused switch logs out fully: empty context token, no cached state, one more
                // logout on the Google agent and a message shown.
                Assert.Equal("", sdk.StateManager.Core.Context.Token);
                Assert.Null(sdk.StateManager.Cache.GetSdkStateCache());
                Assert.Equal(logouts + 1, google.LogoutCount);
                Assert.True(TestHost.HasMessage("切换账号失败"));
            }
            finally
            {
                undo.ForEach(a => a());
            }
        }

        [Fact]
        public void ControllerLogoutsAfterGoogleOrVKontakteLoginLogTheAgentOut()
        {
            var sdk = TestHost.Bootstrap();
            // The same two logouts are checked for each type. ExternalLogout also clears the
            // session's login type to Unknown.
            foreach (var type in new[] { UniversalSdkType.Google, UniversalSdkType.VKontakte })
            {
                PlatformLogin(sdk, type);
                var agent = Hub.GetAccountAgent(type);
                var before = agent.LogoutCount;
                // Item1 of the returned tuple is the success flag.
                Assert.True(AccountSdkController.Logout().Item1);
                Assert.Equal(before + 1, agent.LogoutCount);
                Assert.Equal(LoginStatus.UnLogin, sdk.StateManager.State.Status);

                PlatformLogin(sdk, type);
                AccountSdkController.ExternalLogout();
                Assert.Equal(before + 2, agent.LogoutCount);
                Assert.Equal(UniversalSdkType.Unknown, sdk.StateManager.State.Session.LoginBy);
            }
        }

        [Fact]
        public void RenewOfABannedAccountMarksTheUserBanned()
        {
            var sdk = TestHost.Bootstrap();
            var undo = new List<Action>();
            var renews = Listen<IResult<AccountSuccessResult, Failure<AccountFailResult>>>(
                h => SdkEvents.RenewResultAction += h, h => SdkEvents.RenewResultAction -= h, undo);
            try
            {
                var user = PlatformLogin(sdk, UniversalSdkType.Google);
                TestHost.Server.Ban(user.Id);
                // Renew reports false and marks the user banned. Exactly one RenewResultAction is
                // raised, flagged IsRenew and carrying the banned error code.
                Assert.False(Wait(sdk.StateManager.Renew()));
                Assert.True(sdk.StateManager.State.User.Banned);
                lock (renews)
                {
                    var failed = Assert.Single(renews);
                    Assert.False(failed.IsOk());
                    Assert.True(failed.Error.Error.IsRenew);
                    Assert.Equal((int)AccountSdk.LoginErrorCode.PlayerHasBeenBanned, failed.Error.Error.ErrCode);
                }
            }
            finally
            {
                undo.ForEach(a => a());
            }
        }
    }
}
