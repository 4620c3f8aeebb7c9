/*
 * Drives the password-account flows of AccountSdkController (Ctl) and the AccountSdk facade
 * against TestHost's server. The flows are login with its format checks and throttle, default
 * login, e-mail and phone registration, SMS codes, password reset, account change, phone binding,
 * logouts and profile reads. Each test boots a fresh host and checks the (success, message) pair
 * the controller returns. It also checks AccountStateManager's state, token and cache, and the
 * SdkEvents results gathered by Events. Flows that ask through a dialog are started without
 * awaiting, answered via Dialog, which polls for the newest dialog showing a text, and then
 * awaited with a 15-second limit. Mail links and SMS codes are read from the server's outbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using UniRx;
using Xunit;
using Ctl = BraroNia.Services.Accounts.Sdk.AccountSdkController;

namespace Accounts.Tests
{
    /// <summary>
    /// Jobs 2-10 of the password accounts, from the controller (or the facade) to the services
    /// stand-in and back.
    /// </summary>
    public class PasswordAccountTests
    {
        /// <summary>
        /// Meets every password rule checked here: 9 characters, upper and lower case and a digit,
        /// no spaces.
        /// </summary>
        private const string Pw = "Passw0rd1";
        /// <summary>
        /// Shared state manager whose State, Core.Context and Cache the asserts read.
        /// </summary>
        private static AccountStateManager M => AccountStateManager.Instance;

        // ---- job 2: EmailOrPhoneLogin ----

        [Fact]
        public async Task LoginRefusesBadFormatsBeforeTheThrottle()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            // Four refusals by format, each raising a Login event named after the failed check;
            // "nobody" with a blank password fails both checks, hence "InvalidAccount&Password".
            Assert.Equal((false, "账号格式不正确"), await Ctl.EmailOrPhoneLogin("not-an-account", Pw));
            // "abc" has 3 characters, below the minimum of 6; the next call uses 33, one above the
            // maximum of 32.
            Assert.Equal((false, "密码长度过短，至少需要6位"), await Ctl.EmailOrPhoneLogin(TestHost.NewEmail(), "abc"));
            Assert.Equal((false, "密码长度过长，不能超过32位"), await Ctl.EmailOrPhoneLogin(TestHost.NewPhone(), new string('a', 33)));
            Assert.Equal((false, "密码格式错误，请确保密码中不含空格"), await Ctl.EmailOrPhoneLogin("nobody", "   "));
            Assert.Equal(new[] { "InvalidAccount", "InvalidPassword", "InvalidPassword", "InvalidAccount&Password" },
                events.Login.Select(e => e.Error.Error.ErrMsg));
            // The refusal is also shown as an on-screen message.
            Assert.True(TestHost.HasMessage("密码长度过短"));

            // None of them took a throttle slot.
            Assert.True((await Ctl.EmailOrPhoneLogin(TestHost.NewAccount(), Pw)).Item1);
        }

        /// <summary>
        /// The same account gets two wrong passwords, then the right one straight away.
        /// </summary>
        [Fact]
        public async Task WrongPasswordsAreRefusedAndTheThirdTryWithinFiveSecondsIsThrottled()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            var account = TestHost.NewAccount();
            for (var i = 0; i < 2; i++)
            {
                // Both wrong attempts reach the server and come back as Unauthenticated.
                Assert.Equal((false, "登录失败: 账号或密码错误"), await Ctl.EmailOrPhoneLogin(account, "Wrong0000"));
            }
            Assert.True(TestHost.HasMessage("账号或密码错误"));
            Assert.All(events.Login, e => Assert.Equal((int)LoginErrorKind.Unauthenticated, e.Error.Error.ErrCode));

            // The third attempt is refused by the throttle before the password is checked, so the
            // state stays UnLogin despite the right password.
            Assert.Equal((false, "操作频繁，请稍后重试"), await Ctl.EmailOrPhoneLogin(account, Pw));
            Assert.Equal("FrequentClick", events.Login.Last().Error.Error.ErrMsg);
            Assert.Equal(LoginStatus.UnLogin, M.State.Status);
        }

        /// <summary>
        /// An unknown phone is refused with a dialog, and the register view it leads to is
        /// pre-filled with that phone.
        /// </summary>
        [Fact]
        public async Task AnUnknownAccountGetsTheNotRegisteredDialogAndTheRegisterViewGetsIt()
        {
            TestHost.Bootstrap();
            var facade = AccountSdkUIFacade.GetAccountSdkUIFacade();
            var phone = TestHost.NewPhone();

            Assert.Equal((false, "登录失败: 该账号未注册，请注册后重新登录"), await Ctl.EmailOrPhoneLogin(phone, Pw));
            // This refusal appears only as a dialog, not in the message list.
            Assert.False(TestHost.HasMessage("该账号未注册"));
            Dialog("该账号未注册，请注册后重新登录").AgreeBtn.onClick.Invoke();

            ((AccountLoginView)facade.GetLoginView()).GotoPhoneRegisteViewBtn.onClick.Invoke();
            // The scene is read under UnityEngine.Object.SceneLock while the register view's input
            // field is fetched.
            lock (UnityEngine.Object.SceneLock)
            {
                var registe = facade.transform.Find("PhoneRegisteView").GetComponent<PhoneRegisteView>();
                Assert.Equal(phone, registe.TwoStep1PhoneNumberInputField.text);
            }
        }

        [Fact]
        public async Task LoginSetsStateTokenCacheAndRaisesOk()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            var account = TestHost.NewAccount();

            // A success sets LoggedIn, the user's e-mail and LoginBy Email, and copies the session
            // token into the core context and the saved state cache.
            Assert.Equal((true, "登录成功"), await Ctl.EmailOrPhoneLogin(account, Pw));
            Assert.Equal(LoginStatus.LoggedIn, M.State.Status);
            Assert.Equal(account, M.State.User.Email);
            Assert.Equal(UniversalSdkType.Email, M.State.Session.LoginBy);
            Assert.False(string.IsNullOrEmpty(M.State.Session.Token));
            Assert.Equal(M.State.Session.Token, M.Core.Context.Token);
            Assert.Equal(M.State.Session.Token, M.Cache.GetSdkStateCache().Session.Token);
            // Exactly one login event is raised, an Ok result typed Email.
            var ok = Assert.Single(events.Login);
            Assert.True(ok.IsOk());
            Assert.Equal(UniversalSdkType.Email, ok.Data.SdkType);
            Assert.True(TestHost.HasMessage("登录成功"));
        }

        /// <summary>
        /// With a phone required, an e-mail user without a phone gets the bind prompt before the
        /// login event.
        /// </summary>
        [Fact]
        public async Task AnEmailUserWithoutAPhoneIsPromptedToBindOneWhenTheConfigRequiresIt()
        {
            var config = TestHost.PasswordConfig();
            config.Distro.Profiles.Phone.Required = true;
            TestHost.Bootstrap(config);
            using var events = new Events();

            Assert.Equal((true, "登录成功"), await Ctl.EmailOrPhoneLogin(TestHost.NewAccount(), Pw));
            // The controller already reports success, but the Ok event waits until the bind dialog
            // is answered; declining it raises the event.
            Assert.Empty(events.Login);
            Dialog("请在30天内绑定实际使用的手机号").DisAgreeBtn.onClick.Invoke();
            Assert.True(Assert.Single(events.Login).IsOk());

            // A phone account has its phone: Ok at once.
            Assert.True((await Ctl.EmailOrPhoneLogin(TestHost.NewAccount(Pw, true), Pw)).Item1);
            // The phone account, created with NewAccount(Pw, true), gets no prompt, so its Ok
            // event follows at once and brings the count to 2.
            Assert.Equal(2, events.Login.Count(e => e.IsOk()));
        }

        // ---- job 3: DefaultLogin ----

        [Fact]
        public async Task DefaultLoginSignsInAgainWithTheLastGoodPairUntilTheServerRefusesIt()
        {
            TestHost.Bootstrap();
            var account = TestHost.NewAccount();
            Assert.True((await Ctl.EmailOrPhoneLogin(account, Pw)).Item1);
            // ExternalLogout signs out but leaves the cached last-good account and password for
            // DefaultLogin.
            Ctl.ExternalLogout();

            Assert.Equal((true, "登录成功"), await Ctl.DefaultLogin());
            Assert.Equal(LoginStatus.LoggedIn, M.State.Status);
            Assert.Equal(account, M.State.User.Email);

            // Clears the attempt count so the wrong-password login below reaches the server rather
            // than the throttle.
            TestHost.ResetThrottle();
            await Ctl.EmailOrPhoneLogin(account, "Wrong0000");
            // After the server refused the cached account's password, DefaultLogin finds no cache
            // to use.
            Assert.Equal((false, "默认登录失败：没有缓存数据"), await Ctl.DefaultLogin());
        }

        // ---- job 4: registration ----

        [Fact]
        public async Task EmailRegisteMailsALinkThatCompletesTheAccount()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            var email = TestHost.NewEmail();

            // The verification code is empty for e-mail; success means only that the mail was
            // sent, and the account does not exist until its link is followed.
            var (ok, msg) = await Ctl.EmailRegiste(email, "", Pw, Pw);
            Assert.True(ok);
            Assert.Equal($"验证邮件已发送到邮箱：{email}，请在1h内点击邮件中的链接完成注册", msg);
            Assert.True(Assert.Single(events.SignUp).IsOk());
            Dialog(email);
            Assert.Null(TestHost.Server.FindAccount(email));

            Assert.True(TestHost.Server.FollowLink(TestHost.Server.Outbox.LastLink(email)));
            Assert.True((await Ctl.EmailOrPhoneLogin(email, Pw)).Item1);
        }

        /// <summary>
        /// The phone path registers straight away once the code matches.
        /// </summary>
        [Fact]
        public async Task PhoneRegisteWithTheSentCodeRegistersTheAccount()
        {
            TestHost.Bootstrap();
            var phone = TestHost.NewPhone();
            var code = await SendCode(phone);

            // Other(code) is always a six-digit value different from the real code, so the
            // registration is refused.
            Assert.False((await Ctl.PhoneRegiste(phone, Other(code), Pw, Pw)).Item1);
            Assert.Equal((true, "注册成功"), await Ctl.PhoneRegiste(phone, code, Pw, Pw));
            // Registration leaves the state at RegisteSuccess and does not sign the user in.
            Assert.Equal(LoginStatus.RegisteSuccess, M.State.Status);
            TestHost.ResetThrottle();
            Assert.True((await Ctl.EmailOrPhoneLogin(phone, Pw)).Item1);
        }

        /// <summary>
        /// CommonRegiste picks the e-mail or phone path from the account's shape and checks the
        /// password rules before anything is sent.
        /// </summary>
        [Fact]
        public async Task CommonRegisteRoutesByShapeAndRefusesBadInput()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            var email = TestHost.NewEmail();
            var phone = TestHost.NewPhone();

            Assert.Equal((false, "账号格式不正确"), await Ctl.CommonRegiste("nobody", "", Pw, Pw));
            // RegexUtil.ValidatePassword, before anything is sent
            Assert.Equal((false, "密码不能小于八位，且必须同时包含大小写字母、数字或特殊字符"), await Ctl.CommonRegiste(email, "", "Pass0", "Pass0"));
            Assert.Equal((false, "密码长度过长，不能超过32位"), await Ctl.CommonRegiste(email, "", "Aa1" + new string('x', 30), ""));
            Assert.Equal((false, "密码格式错误，请确保密码中不含空格"), await Ctl.CommonRegiste(email, "", "Pass word1", ""));
            Assert.Equal((false, "密码必须同时包含大小写字母、数字或特殊字符"), await Ctl.CommonRegiste(email, "", "password1", ""));
            Assert.Equal((false, "密码必须同时包含大小写字母、数字或特殊字符"), await Ctl.CommonRegiste(phone, "123456", "Password", ""));
            // Six refused calls but five events: the unshaped "nobody" raises none, the e-mail
            // ones are typed Email and the phone one Phone.
            Assert.Equal(new[] { UniversalSdkType.Email, UniversalSdkType.Email, UniversalSdkType.Email, UniversalSdkType.Email, UniversalSdkType.Phone },
                events.SignUp.Select(e => e.Error.Error.SdkType));
            // The password confirmation is compared only once the password passes the rules, and
            // the event records "PasswordDifferent".
            Assert.Equal((false, "两次输入密码不一致，请检查密码"), await Ctl.CommonRegiste(phone, "123456", "Password!", "Password?"));
            Assert.Equal("PasswordDifferent", events.SignUp.Last().Error.Error.ErrMsg);
            // None of the refused e-mail registrations sent a mail.
            Assert.Null(TestHost.Server.Outbox.LastTo(email));

            var taken = TestHost.NewAccount();
            // An existing account is refused by the server with UserAlreadyExists.
            Assert.Equal((false, "该账号已经被注册了"), await Ctl.CommonRegiste(taken, "", Pw, Pw));
            Assert.Equal((int)RegisterErrorCode.UserAlreadyExists, events.SignUp.Last().Error.Error.ErrCode);
        }

        // ---- job 5: SendSmsCode and VerifySmsCode ----

        [Fact]
        public async Task SendSmsCodeAsksFirstAndVerifySmsCodeChecksTheCode()
        {
            TestHost.Bootstrap();
            var phone = TestHost.NewPhone();
            // "12345" is rejected as a phone before any dialog opens.
            Assert.Equal((false, "手机号格式不正确，请输入正确的手机号格式"), await Ctl.SendSmsCode("12345"));

            // Not awaited: the call finishes only once its confirmation dialog is answered, and
            // declining cancels it without sending a code.
            var cancelled = Ctl.SendSmsCode(phone);
            Dialog(phone).DisAgreeBtn.onClick.Invoke();
            Assert.Equal((false, "取消发送"), await Done(cancelled));
            Assert.Null(TestHost.Server.Outbox.LastCode(phone));

            var code = await SendCode(phone);
            // Five digits fail the six-digit check before the code is compared.
            Assert.Equal((false, "请输入您收到的六位数字验证码"), await Ctl.VerifySmsCode(phone, "12345"));
            Assert.Equal((false, "验证码错误，请重新获取验证码"), await Ctl.VerifySmsCode(phone, Other(code)));
            Assert.Equal((true, "验证成功"), await Ctl.VerifySmsCode(phone, code));

            // A second code within the minute is refused.
            var again = Ctl.SendSmsCode(phone);
            // The send is agreed, yet the server refuses it as too frequent.
            Dialog(phone).AgreeBtn.onClick.Invoke();
            Assert.Equal((false, "操作频繁，请稍后重试"), await Done(again));
        }

        // ---- job 6: password reset ----

        [Fact]
        public async Task EmailPasswordResetTakesEffectWhenTheMailedLinkIsFollowed()
        {
            TestHost.Bootstrap();
            var email = TestHost.NewAccount();
            // Refusals come in order: account format, password mismatch, then an unknown account.
            Assert.Equal((false, "账号格式不正确"), await Ctl.CommonChangePassword("nobody", "NewPassw0rd", "NewPassw0rd"));
            Assert.Equal((false, "两次输入密码不一致，请检查密码"), await Ctl.CommonChangePassword(email, "NewPassw0rd", "NewPassw0rd!"));
            Assert.Equal((false, "该账号未注册，请注册后重试"), await Ctl.CommonChangePassword(TestHost.NewEmail(), "NewPassw0rd", "NewPassw0rd"));

            Assert.Equal((true, "已发送邮件到绑定的邮箱，请在邮箱中确认修改操作"), await Ctl.CommonChangePassword(email, "NewPassw0rd", "NewPassw0rd"));
            // The new password takes effect only when the mailed link is followed: the old one
            // then fails and the new one works.
            Assert.True(TestHost.Server.FollowLink(TestHost.Server.Outbox.LastLink(email)));
            Assert.Equal("登录失败: 账号或密码错误", (await Ctl.EmailOrPhoneLogin(email, Pw)).Item2);
            Assert.True((await Ctl.EmailOrPhoneLogin(email, "NewPassw0rd")).Item1);
        }

        [Fact]
        public async Task PhonePasswordResetChecksTheCode()
        {
            TestHost.Bootstrap();
            var phone = TestHost.NewAccount(Pw, true);
            var code = await SendCode(phone);

            // A wrong code leaves the password unchanged, and the right code changes it at once.
            Assert.Equal((false, "重置密码失败：验证码错误"), await Ctl.CommonChangePassword(phone, "NewPassw0rd", "NewPassw0rd", Other(code)));
            Assert.Equal((true, "密码修改成功"), await Ctl.CommonChangePassword(phone, "NewPassw0rd", "NewPassw0rd", code));
            Dialog("密码修改成功").AgreeBtn.onClick.Invoke();
            Assert.True((await Ctl.EmailOrPhoneLogin(phone, "NewPassw0rd")).Item1);
        }

        // ---- job 7: change account ----

        [Fact]
        public async Task CommonChangeAccountNeedsALoginAndFollowsTheLoginPlane()
        {
            // E-mail-only config: CommonChangeAccount first needs a login, then takes the e-mail
            // path.
            TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Email));
            var email = TestHost.NewEmail();
            Assert.Equal((false, "您尚未登录，请先登录"), await Ctl.CommonChangeAccount(email, email));

            Assert.True((await Ctl.EmailOrPhoneLogin(TestHost.NewAccount(), Pw)).Item1);
            // EmailOnly: the e-mail path, which wants an e-mail given twice
            Assert.Equal((false, "两次输入账户不一致，请检查账户"), await Ctl.CommonChangeAccount(email, TestHost.NewEmail()));
            // A phone number given on the e-mail path fails the e-mail format check.
            Assert.Equal((false, "邮箱格式不正确，请输入正确的邮箱格式"), await Ctl.CommonChangeAccount(TestHost.NewPhone(), ""));

            // PhoneOrEmail: the phone path
            TestHost.Bootstrap();
            // Under the default config the phone path applies, so an e-mail fails the phone format
            // check.
            Assert.True((await Ctl.EmailOrPhoneLogin(TestHost.NewAccount(), Pw)).Item1);
            Assert.Equal((false, "手机号格式不正确，请输入正确的手机号格式"), await Ctl.CommonChangeAccount(email, email));
        }

        [Fact]
        public async Task EmailChangeAccountWaitsForTheMailedConfirmation()
        {
            TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Email));
            AccountSdkUIFacade.GetAccountSdkUIFacade();
            var old = TestHost.NewAccount();
            Assert.True((await Ctl.EmailOrPhoneLogin(old, Pw)).Item1);
            var taken = TestHost.NewAccount();
            // Changing to an e-mail already in use is refused.
            Assert.Equal((false, "该邮箱被占用，请更换邮箱"), await Ctl.EmailChangeAccount(taken, taken));

            var email = TestHost.NewEmail();
            Assert.Equal((true, "已发送邮件到绑定的邮箱，请在邮箱中确认修改操作"), await Ctl.EmailChangeAccount(email, email));
            // The old account is not renamed before the mailed link is followed.
            Assert.Null(TestHost.Server.FindAccount(email));
            // Agree hands the mail site to the engine, whose stand-in prints it.
            var console = Console.Out;
            // The console is captured while Agree opens the mail site, and restored even if the
            // click throws.
            var written = new System.IO.StringWriter();
            Console.SetOut(written);
            try
            {
                Dialog("已发送邮件到绑定的邮箱").AgreeBtn.onClick.Invoke();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[Application.OpenURL] https://", written.ToString());

            Assert.True(TestHost.Server.FollowLink(TestHost.Server.Outbox.LastLink(email)));
            // The player comes back from the mail reader.
            UnityEngine.Application.SetFocus(false);
            // Losing and regaining focus prompts the check for the confirmed change, which shows
            // the success dialog; agreeing signs the user out.
            UnityEngine.Application.SetFocus(true);
            Dialog("账户修改成功").AgreeBtn.onClick.Invoke();
            Assert.Equal(LoginStatus.UnLogin, M.State.Status);

            Assert.True((await Ctl.EmailOrPhoneLogin(email, Pw)).Item1);
            // The old e-mail no longer exists; the new one signs in with the same password.
            Assert.Null(TestHost.Server.FindAccount(old));
        }

        [Fact]
        public async Task PhoneChangeAccountConfirmLogsOutAndTheNewPhoneSignsIn()
        {
            TestHost.Bootstrap();
            using var events = new Events();
            var old = TestHost.NewAccount(Pw, true);
            Assert.True((await Ctl.EmailOrPhoneLogin(old, Pw)).Item1);
            // A change to the same phone and a change to a taken phone are both refused.
            Assert.Equal((false, "请修改不同的手机号"), await Ctl.CommonChangeAccount(old, old));
            var taken = TestHost.NewAccount(Pw, true);
            Assert.Equal((false, "该手机号被占用，请更换手机号"), await Ctl.CommonChangeAccount(taken, taken));

            var phone = TestHost.NewPhone();
            var code = await SendCode(phone);
            // The new phone's code must be verified before CommonChangeAccount accepts it.
            Assert.True((await Ctl.VerifySmsCode(phone, code)).Item1);
            Assert.Equal((true, "账户修改成功"), await Ctl.CommonChangeAccount(phone, phone));
            // The user stays signed in until the success dialog is agreed, which logs out and
            // raises one logout event.
            Assert.Equal(LoginStatus.LoggedIn, M.State.Status);
            Dialog("账户修改成功").AgreeBtn.onClick.Invoke();
            AssertSignedOut();
            Assert.Equal(1, events.Logouts);

            Assert.True((await Ctl.EmailOrPhoneLogin(phone, Pw)).Item1);
            Assert.Null(TestHost.Server.FindAccount(old));
        }

        // ---- job 8: bind a phone to an e-mail account ----

        [Fact]
        public async Task EmailAccountBindPhoneBindsAndTheBoundPhoneSignsIn()
        {
            TestHost.Bootstrap();
            var phone = TestHost.NewPhone();
            Assert.Equal((false, "您尚未登录，请先登录"), await Ctl.EmailAccountBindPhone(phone));
            var email = TestHost.NewAccount();
            Assert.True((await Ctl.EmailOrPhoneLogin(email, Pw)).Item1);

            var code = await SendCode(phone);
            Assert.True((await Ctl.VerifySmsCode(phone, code)).Item1);
            // Binding needs a login and a verified code for the new phone, and agreeing the
            // success dialog signs the user out.
            Assert.Equal((true, "手机号绑定成功"), await Ctl.EmailAccountBindPhone(phone));
            Dialog("手机号绑定成功").AgreeBtn.onClick.Invoke();
            AssertSignedOut();

            Assert.True((await Ctl.EmailOrPhoneLogin(phone, Pw)).Item1);
            // The phone signs in to the same user, which now has both the e-mail and the phone.
            Assert.Equal(email, M.State.User.Email);
            Assert.Equal(phone, M.State.User.Phone);
        }

        // ---- job 9: the logouts ----

        [Fact]
        public async Task LogoutsClearTheSessionAndOnlyTheControllersLogoutRaisesTheEvent()
        {
            var sdk = TestHost.Bootstrap();
            using var events = new Events();
            var account = TestHost.NewAccount();

            Assert.True((await Ctl.EmailOrPhoneLogin(account, Pw)).Item1);
            // Ctl.Logout returns its result and raises the logout event; ExternalLogout below
            // clears the same state without raising it, so the count stays 1.
            Assert.Equal((true, "退出登录成功"), Ctl.Logout());
            AssertSignedOut();
            Assert.Equal(1, events.Logouts);

            Assert.True((await Ctl.EmailOrPhoneLogin(account, Pw)).Item1);
            Ctl.ExternalLogout();
            AssertSignedOut();
            Assert.Equal(1, events.Logouts);

            // This is the third login of the test, so the throttle is reset first.
            TestHost.ResetThrottle();
            Assert.True((await Ctl.EmailOrPhoneLogin(account, Pw)).Item1);
            var called = 0;
            sdk.Logout(() => called++);
            // Declining the facade's confirmation keeps the session and skips the callback;
            // agreeing signs out and calls it once, without another logout event.
            Dialog("确定退出登录？").DisAgreeBtn.onClick.Invoke();
            Assert.Equal(LoginStatus.LoggedIn, M.State.Status);
            sdk.Logout(() => called++);
            Dialog("确定退出登录？").AgreeBtn.onClick.Invoke();
            AssertSignedOut();
            Assert.Equal(1, called);
            Assert.Equal(1, events.Logouts);
        }

        // ---- job 10: the user's profile ----

        [Fact]
        public async Task GetUserProfileRemoteRefreshesTheUserAndLocalAnswersTheState()
        {
            var sdk = TestHost.Bootstrap();
            var account = TestHost.NewAccount();
            Assert.True((await Ctl.EmailOrPhoneLogin(account, Pw)).Item1);
            // The cached e-mail is changed locally so a refresh can be told apart from a local
            // read.
            sdk.StateManager.State.User.Email = "stale@example.com";

            // Local mode returns the state as it is, with the changed e-mail.
            Assert.Equal("stale@example.com", (await sdk.GetUserProfile(AccountSdk.GetUserProfileMode.Local).ToTask()).User.Email);
            // Remote mode, the default, fetches the user from the server and returns the same
            // State object with the real e-mail.
            var state = await Done(sdk.GetUserProfile().ToTask());
            Assert.Same(sdk.StateManager.State, state);
            Assert.Equal(account, state.User.Email);
            Assert.Same(state.User, sdk.GetUserInfo());

            // Signed out, the service refuses the refresh.
            Ctl.ExternalLogout();
            // With the session gone the remote fetch fails with ApiException<ErrorResponse>.
            await Assert.ThrowsAsync<ApiException<ErrorResponse>>(() => Done(sdk.GetUserProfile().ToTask()));
        }

        // ---- helpers ----

        private static Task<T> Done<T>(Task<T> task) => task.WaitAsync(TimeSpan.FromSeconds(15));

        /// <summary>The newest dialog, once it shows the text.</summary>
        private static UIWindowDialog Dialog(string text)
        {
            // Assigned inside the condition so the dialog found by the last poll is returned; the
            // assert message names the awaited text.
            UIWindowDialog dialog = null;
            Assert.True(TestHost.WaitUntil(() => (dialog = TestHost.LatestDialog()) != null && dialog.contentText.text.Contains(text)),
                "no dialog with " + text);
            return dialog;
        }

        /// <summary>SendSmsCode, agreed in its dialog; the code the phone got.</summary>
        private static async Task<string> SendCode(string phone)
        {
            // Started without awaiting because it waits for the dialog answered on the next line;
            // afterwards the code is read from the server's outbox.
            var sending = Ctl.SendSmsCode(phone);
            Dialog(phone).AgreeBtn.onClick.Invoke();
            Assert.Equal((true, "验证码已发送"), await Done(sending));
            return TestHost.Server.Outbox.LastCode(phone);
        }

        /// <summary>
        /// Gives a six-digit code that never equals the given one: "000000" maps to "111111", and
        /// any other code to "000000".
        /// </summary>
        private static string Other(string code) => code == "000000" ? "111111" : "000000";

        /// <summary>
        /// A full sign-out: UnLogin status, user id 0, empty context token and no saved state
        /// cache.
        /// </summary>
        private static void AssertSignedOut()
        {
            Assert.Equal(LoginStatus.UnLogin, M.State.Status);
            Assert.Equal(0, M.State.User.Id);
            Assert.Equal("", M.Core.Context.Token);
            Assert.Null(M.Cache.GetSdkStateCache());
        }

        /// <summary>
        /// Collects the SdkEvents results for one test; it subscribes when built and unsubscribes
        /// in Dispose, so each test's using block keeps handlers from reaching later tests.
        /// </summary>
        private sealed class Events : IDisposable
        {
            public readonly List<IResult<AccountSuccessResult, Failure<AccountFailResult>>> Login = new List<IResult<AccountSuccessResult, Failure<AccountFailResult>>>();
            public readonly List<IResult<AccountSuccessResult, Failure<AccountFailResult>>> SignUp = new List<IResult<AccountSuccessResult, Failure<AccountFailResult>>>();
            public int Logouts;

            public Events()
            {
                SdkEvents.LoginResultAction += OnLogin;
                SdkEvents.SignUpResultAction += OnSignUp;
                SdkEvents.LogoutAction += OnLogout;
            }

            /// <summary>
            /// The result lists are changed under a lock on the list itself.
            /// </summary>
            private void OnLogin(IResult<AccountSuccessResult, Failure<AccountFailResult>> r) { lock (Login) Login.Add(r); }
            private void OnSignUp(IResult<AccountSuccessResult, Failure<AccountFailResult>> r) { lock (SignUp) SignUp.Add(r); }
            private void OnLogout(bool ok) => Logouts++;

            public void Dispose()
            {
                SdkEvents.LoginResultAction -= OnLogin;
                SdkEvents.SignUpResultAction -= OnSignUp;
                SdkEvents.LogoutAction -= OnLogout;
            }
        }
    }
}
