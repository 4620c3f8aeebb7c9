/*
 * Drives the account screens through AccountSdkUIFacade and TestHost.View<T>. Tests press buttons
 * by invoking onClick and set input fields and toggles directly, then check which views are
 * active, what the server received (codes, links, accounts) and which messages and dialogs
 * appeared. OpenLoginWindow starts a password login whose task completes only when the window
 * resolves, so tests keep operating the window while the login is pending. Timed effects such as
 * the message slide, the shake, the mismatch marks and the countdown are checked by polling with
 * WaitUntil or by sleeping.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using CoreKit.Config;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>The account screens, opened through the facade and driven through their own fields and buttons.</summary>
    public class AccountScreenTests
    {
        /// <summary>
        /// Reads the object's own active flag, not whether its parents are active.
        /// </summary>
        private static bool Shown(Component c) => c.gameObject.activeSelf;

        /// <summary>Opens the password window as a game does, without the last login's saved password.</summary>
        private static Task<IResult<SdkState, Failure<AccountSdk.LoginErrorCode>>> OpenLoginWindow(AccountSdk sdk)
        {
            AccountStateManager.Instance.Cache.LastLoginSuccessPassword = "";
            // Without the 15 second Timeout, a window nobody answers would leave the task waiting
            // forever. With it, the task fails instead.
            return sdk.Login(UniversalSdkType.SdkTypePassword).Timeout(TimeSpan.FromSeconds(15)).ToTask();
        }

        /// <summary>Presses what opens a dialog, then the new dialog's Agree.</summary>
        private static void Agree(Button opener)
        {
            // Comparing against the dialog shown before keeps an older dialog that is still open
            // from being mistaken for the new one.
            var before = TestHost.LatestDialog();
            opener.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => TestHost.LatestDialog() != null && TestHost.LatestDialog() != before));
            // The dialog may appear only after an asynchronous step, hence the wait above before
            // its Agree is pressed.
            TestHost.LatestDialog().AgreeBtn.onClick.Invoke();
        }

        private static string Code(string phone)
        {
            // Polls the server outbox until a code for this phone exists, then reads it again.
            Assert.True(TestHost.WaitUntil(() => TestHost.Server.Outbox.LastCode(phone) != null));
            return TestHost.Server.Outbox.LastCode(phone);
        }

        [Fact]
        public void FacadeCallsShowHideSwitchPanelsAndShowAMessage()
        {
            var sdk = TestHost.Bootstrap();
            var facade = AccountSdkUIFacade.GetAccountSdkUIFacade();
            var group = facade.GetComponent<CanvasGroup>();
            sdk.HideUiView();
            // Hiding sets alpha to 0 and blocks interaction. Showing restores alpha 1 and
            // interaction.
            Assert.Equal((0f, false), (group.alpha, group.interactable));
            sdk.ShowUiView();
            Assert.Equal((1f, true), (group.alpha, group.interactable));

            // The account data panel and the cloud save panel are exclusive: showing one hides the
            // other.
            sdk.ShowAccountData();
            Assert.True(Shown(TestHost.View<AccountInformationView>()));
            Assert.False(Shown(TestHost.View<CloudSaveInfoView>()));
            sdk.ShowCloudInfo();
            Assert.False(Shown(TestHost.View<AccountInformationView>()));
            Assert.True(Shown(TestHost.View<CloudSaveInfoView>()));
            // ShowAccountData returns an object that can chain a further panel switch.
            sdk.ShowAccountData().ShowCloudSaveInfo();
            Assert.True(Shown(TestHost.View<CloudSaveInfoView>()));

            sdk.HideUIRightBottom();
            Assert.False(facade.CloudSaveInfoBtn.gameObject.activeSelf || facade.AccountInformationBtn.gameObject.activeSelf);
            sdk.ShowUIRightBottom();
            Assert.True(facade.CloudSaveInfoBtn.gameObject.activeSelf && facade.AccountInformationBtn.gameObject.activeSelf);

            // A unique text, so the lookup below finds this message among earlier ones.
            var text = "msg " + Guid.NewGuid();
            var started = DateTime.Now;
            sdk.ShowMsg(text);
            UITempMsg msg;
            // The hierarchy is walked under the scene lock. Passing true includes inactive
            // children.
            lock (UnityEngine.Object.SceneLock)
            {
                msg = AccountSdkUIFacade.GetCloudSaveCanvas().GetComponentsInChildren<UITempMsg>(true).First(m => m.text.text == text);
            }
            var rect = msg.GetComponent<RectTransform>();
            // The message starts sliding up only after more than 4 seconds from ShowMsg.
            Assert.True(TestHost.WaitUntil(() => rect.anchoredPosition.y > 0, 6000));
            Assert.True(DateTime.Now - started > TimeSpan.FromSeconds(4));
            // Once destroyed, the Unity object compares as false, so this waits up to 1 s for its
            // removal.
            Assert.True(TestHost.WaitUntil(() => !msg, 1000));
        }

        [Fact]
        public void CloudSaveButtonKeepsTheDistroRuleAfterOAuthLoginAndShowRightBottom()
        {
            var config = new GameConfig { Id = "tests" };
            config.Distro.GrantTypes.Add(new GrantType { Type = "Google" });
            // The distro rule hides the cloud save button. Both the OAuth login and
            // HideUIRightBottom followed by ShowUIRightBottom must keep it hidden.
            config.Distro.AdditionalRules = new AdditionalRules { ShowCloudInfoButton = false };
            var sdk = TestHost.Bootstrap(config);
            var facade = AccountSdkUIFacade.GetAccountSdkUIFacade();
            CoreKit.Agent.AgentHub.Instance.SignInPlatformUser(UniversalSdkType.Google, "p" + Guid.NewGuid().ToString("N"), "Player");
            Assert.True(sdk.Login(UniversalSdkType.Google).Timeout(TimeSpan.FromSeconds(15)).ToTask().Result.IsOk());
            Assert.True(Shown(facade.AccountInformationBtn) && !Shown(facade.CloudSaveInfoBtn));
            sdk.HideUIRightBottom().ShowUIRightBottom();
            Assert.True(Shown(facade.AccountInformationBtn) && !Shown(facade.CloudSaveInfoBtn));
        }

        [Fact]
        public void PasswordWindowGivesOkThroughItsButtonsAndCancelledWhenClosed()
        {
            var sdk = TestHost.Bootstrap();
            var account = TestHost.NewAccount();
            var login = OpenLoginWindow(sdk);
            var view = TestHost.View<AccountLoginView>();
            Assert.True(Shown(view));
            view.AccountInputField.text = account;
            view.PasswordInputField.text = "Passw0rd1";
            view.LoginBtn.onClick.Invoke();
            // Pressing Login completes the pending login task with Ok, logs in and closes the
            // window.
            Assert.True(login.Result.IsOk());
            Assert.True(AccountStateManager.Instance.HasLoggedIn);
            Assert.False(Shown(view));

            // A new Bootstrap before reopening the window on the same sdk. Exit then completes the
            // login as Cancelled and closes the view.
            TestHost.Bootstrap();
            login = OpenLoginWindow(sdk);
            Assert.True(Shown(view));
            view.ExitBtn.onClick.Invoke();
            Assert.Equal(AccountSdk.LoginErrorCode.Cancelled, login.Result.Error.Error);
            Assert.False(Shown(view));
        }

        [Fact]
        public void LoginViewAsksConsentShowsPasswordAndNavigates()
        {
            var config = TestHost.PasswordConfig();
            config.Distro.ShowPrivacyPolicy = PrivacyPolicyKind.Show;
            config.Distro.GrantTypes.GetPasswordAuth().AllowRegister.Disabled = true;
            var sdk = TestHost.Bootstrap(config);
            var account = TestHost.NewAccount();
            OpenLoginWindow(sdk);
            var view = TestHost.View<AccountLoginView>();
            Assert.True(Shown(view.PrivacyPolicyToggle));
            view.AccountInputField.text = account;
            view.PasswordInputField.text = "Passw0rd1";

            // Unticked: the content shakes, the red frame ends shown, nothing is sent.
            var red = view.content.Find("PrivacyTog/Background_Red").gameObject;
            view.PrivacyPolicyToggle.isOn = true;
            Assert.False(red.activeSelf);
            view.PrivacyPolicyToggle.isOn = false;
            var position = view.content.GetComponent<RectTransform>();
            // Login with consent unticked: the content shakes (x leaves 0 within 1 s), and after
            // 1.6 s it is back at zero with the red frame shown. No message appears and no login
            // happens.
            view.LoginBtn.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => position.anchoredPosition.x != 0, 1000));
            Thread.Sleep(1600);
            Assert.True(red.activeSelf);
            Assert.Equal(Vector2.zero, position.anchoredPosition);
            Assert.Empty(TestHost.Messages);
            Assert.False(AccountStateManager.Instance.HasLoggedIn);

            view.PasswordNotSeeBtn.onClick.Invoke();
            // The not-see button switches the field to Standard content, the see button back to
            // Password, and the text is kept throughout.
            Assert.Equal(InputField.ContentType.Standard, view.PasswordInputField.contentType);
            view.PasswordSeeBtn.onClick.Invoke();
            Assert.Equal(InputField.ContentType.Password, view.PasswordInputField.contentType);
            Assert.Equal("Passw0rd1", view.PasswordInputField.text);

            view.GotoPhoneRegisteViewBtn.onClick.Invoke();
            Assert.True(TestHost.HasMessage("注册功能暂时关闭"));
            Assert.True(Shown(view));
            Assert.False(Shown(TestHost.View<PhoneRegisteView>()));

            view.GotoChangePasswordViewBtn.onClick.Invoke();
            var change = TestHost.View<AccountChangePasswordView>();
            Assert.False(Shown(view));
            Assert.True(Shown(change));
            // The change password view is opened with the account from the login field already
            // filled in.
            Assert.Equal(account, change.AccountInputField.text);
            change.ExitBtn.onClick.Invoke();
            Assert.True(Shown(view));
            view.ExitBtn.onClick.Invoke();
            Assert.False(Shown(view));

            OpenLoginWindow(sdk);
            view.AccountInputField.text = account;
            view.PasswordInputField.text = "Passw0rd1";
            // With consent ticked, the same input logs in.
            view.PrivacyPolicyToggle.isOn = true;
            Assert.False(red.activeSelf);
            view.LoginBtn.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => AccountStateManager.Instance.HasLoggedIn));
        }

        [Fact]
        public void LoginButtonWithNoDistroAsksConsentAsTheViewShowsIt()
        {
            var config = TestHost.PasswordConfig();
            var sdk = TestHost.Bootstrap(config);
            OpenLoginWindow(sdk);
            var view = TestHost.View<AccountLoginView>();
            var position = view.content.GetComponent<RectTransform>();
            var distro = config.Distro;
            // Distro is cleared after the window has opened with its consent toggle. Pressing
            // Login still shakes, so a missing distro is treated as requiring consent. The distro
            // is put back in finally because the sdk keeps using this config.
            config.Distro = null;
            try
            {
                view.LoginBtn.onClick.Invoke();
                Assert.True(TestHost.WaitUntil(() => position.anchoredPosition.x != 0, 1000));
            }
            finally
            {
                config.Distro = distro;
            }
        }

        [Fact]
        public void UsedAccountsDropdownFillsTheAccountField()
        {
            var sdk = TestHost.Bootstrap();
            // The same view component is read after every later Bootstrap.
            var view = TestHost.View<AccountLoginView>();
            string first = TestHost.NewAccount(), second = TestHost.NewAccount();
            foreach (var account in new[] { first, second })
            {
                TestHost.Bootstrap();
                OpenLoginWindow(sdk);
                view.AccountInputField.text = account;
                view.PasswordInputField.text = "Passw0rd1";
                view.LoginBtn.onClick.Invoke();
                // A new Bootstrap before each login makes both accounts go through the window.
                Assert.True(TestHost.WaitUntil(() => !Shown(view)));
            }

            TestHost.Bootstrap();
            view.AccountInputField.text = "";
            OpenLoginWindow(sdk);
            var dropdown = view.transform.Find("AccountLoginContent/AccountContent/AccountDropdown").GetComponent<Dropdown>();
            // Reopened with an empty field, the window fills in the most recent account, and the
            // dropdown lists accounts newest first.
            Assert.Equal(second, view.AccountInputField.text);
            Assert.Equal(new[] { second, first }, dropdown.options.Take(2).Select(o => o.text));

            dropdown.value = 0;
            dropdown.Show();
            var rows = dropdown.transform.Find("Dropdown List/Viewport/Content");
            // Child 2 is the row for the second option, first, as the next assertion checks.
            // Picking it fills the account field.
            rows.GetChild(2).GetComponent<Toggle>().isOn = true;
            Assert.Equal(first, view.AccountInputField.text);
            // The list object is destroyed once a row is picked.
            Assert.False(rows);
        }

        [Fact]
        public void EmailViewTabsRegisterSuggestionMismatchMarksAndExplanation()
        {
            var sdk = TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Email, PasswordAuthAccountType.Email));
            OpenLoginWindow(sdk);
            var view = TestHost.View<EmailLoginRegisteView>();
            Assert.True(Shown(view) && Shown(view.LoginView) && !Shown(view.RegisteView));

            // An unknown account: the warning dialog, then the register tab suggests it.
            var email = TestHost.NewEmail();
            view.LoginEmailInputField.text = email;
            view.LoginPasswordInputField.text = "Passw0rd1";
            // Logging in with an account that does not exist brings up a warning dialog, agreed to
            // here. The register tab then offers the same email.
            Agree(view.LoginBtn);
            view.RegisteViewBtn.onClick.Invoke();
            Assert.True(Shown(view.RegisteView) && !Shown(view.LoginView));
            Assert.Equal("注册", view.TitleText.text);
            Assert.Equal(email, view.RegisteEmailInputField.text);

            // Holding the info button shows the explanation after a short delay, and releasing it
            // hides the explanation at once.
            view.InfoBtn.OnPointerDown(null);
            Assert.True(TestHost.WaitUntil(() => Shown(view.ExplainText)));
            Assert.Contains("邮箱", view.ExplainText.text);
            view.InfoBtn.OnPointerUp(null);
            Assert.False(Shown(view.ExplainText));

            view.RegistePasswordInputField.text = "Passw0rd1";
            view.RegisteConfirmPasswordInputField.text = "Passw0rd2";
            view.RegisteBtn.onClick.Invoke();
            // Different passwords mark both fields within 1 s, and the marks clear on their own
            // within 3 s.
            Assert.True(TestHost.WaitUntil(() => view.PasswordDiffGa.activeSelf && view.ConfirmPasswordDiffGa.activeSelf, 1000));
            Assert.True(TestHost.WaitUntil(() => !view.PasswordDiffGa.activeSelf && !view.ConfirmPasswordDiffGa.activeSelf, 3000));

            view.RegisteConfirmPasswordInputField.text = "Passw0rd1";
            view.RegisteBtn.onClick.Invoke();
            // Matching passwords send the user back to the login tab with the email filled in. The
            // account exists on the server only after the mailed link is followed.
            Assert.True(TestHost.WaitUntil(() => Shown(view.LoginView)));
            Assert.Equal(email, view.LoginEmailInputField.text);
            Assert.True(TestHost.Server.FollowLink(TestHost.Server.Outbox.LastLink(email)));
            Assert.NotNull(TestHost.Server.FindAccount(email));

            view.RegisteViewBtn.onClick.Invoke();
            // Exit on the register tab returns to the login tab. A second Exit closes the window.
            view.ExitBtn.onClick.Invoke();
            Assert.True(Shown(view.LoginView) && Shown(view));
            view.ExitBtn.onClick.Invoke();
            Assert.False(Shown(view));

            // Login through the tab, then remove the account from the used-accounts list.
            OpenLoginWindow(sdk);
            view.LoginEmailInputField.text = email;
            view.LoginPasswordInputField.text = "Passw0rd1";
            view.LoginBtn.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => !Shown(view) && AccountStateManager.Instance.HasLoggedIn));
            // Logging out lets the window open again, with the used email filled in.
            AccountSdkController.ExternalLogout();
            OpenLoginWindow(sdk);
            Assert.Equal(email, view.LoginEmailInputField.text);
            var dropdown = view.LoginView.Find("AccountDropdown").GetComponent<Dropdown>();
            dropdown.Show();
            // The button inside row 1 removes that account from the list, so the email is no
            // longer the first option.
            dropdown.transform.Find("Dropdown List/Viewport/Content").GetChild(1).Find("Button").GetComponent<Button>().onClick.Invoke();
            Assert.NotEqual(email, dropdown.options.FirstOrDefault()?.text);
            // After the removal, the dropdown list is present again within 2 s.
            Assert.True(TestHost.WaitUntil(() => Enumerable.Range(0, dropdown.transform.childCount)
                .Any(i => dropdown.transform.GetChild(i).name == "Dropdown List"), 2000));
        }

        [Fact]
        public void PhoneRegisterViewSendsAndVerifiesACodeThenSetsThePassword()
        {
            var sdk = TestHost.Bootstrap();
            OpenLoginWindow(sdk);
            var login = TestHost.View<AccountLoginView>();
            login.GotoPhoneRegisteViewBtn.onClick.Invoke();
            var view = TestHost.View<PhoneRegisteView>();
            Assert.True(Shown(view) && Shown(view.TwoStep1Tran) && !Shown(view.TwoStep2Tran) && !Shown(login));

            var phone = TestHost.NewPhone();
            // The field keeps only the phone number and drops the two extra digits.
            view.TwoStep1PhoneNumberInputField.text = phone + "99";
            Assert.Equal(phone, view.TwoStep1PhoneNumberInputField.text);
            // Consent is ticked before sending, then the dialog that sending opens is agreed to.
            view.PrivacyPolicyToggle.isOn = true;
            Agree(view.TwoStep1SendSmsBtn);
            var code = Code(phone);
            var label = view.TwoStep1SendSmsBtn.GetComponentInChildren<Text>();
            Assert.True(TestHost.WaitUntil(() => label.text.Contains("秒后重新获取")));
            // After sending, the button shows a countdown and is disabled, and the guide text
            // highlights step 2.
            Assert.False(view.TwoStep1SendSmsBtn.interactable);
            Assert.True(TestHost.WaitUntil(() => view.TwoStep1GuideText.text.Contains("<b><color=#F57884>2.")));

            view.TwoStep1SmsInputField.text = code;
            view.TwoStep1ConfirmSmsBtn.onClick.Invoke();
            // A correct code moves the view from step 1 to step 2. Setting the password then
            // returns to the login view, with the account created.
            Assert.True(TestHost.WaitUntil(() => Shown(view.TwoStep2Tran) && !Shown(view.TwoStep1Tran)));
            view.TwoStep2PasswordInputField.text = "Passw0rd1";
            view.TwoStep2ConfirmPasswordInputField.text = "Passw0rd1";
            view.TwoStep2SetPasswordBtn.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => !Shown(view) && Shown(login)));
            Assert.NotNull(TestHost.Server.FindAccount(phone));
            Assert.True(AccountSdkController.EmailOrPhoneLogin(phone, "Passw0rd1").Result.Item1);
        }

        [Fact]
        public void ChangePasswordViewSendsACodeAndResetsThePassword()
        {
            var sdk = TestHost.Bootstrap();
            var phone = TestHost.NewAccount("Passw0rd1", phone: true);
            OpenLoginWindow(sdk);
            var login = TestHost.View<AccountLoginView>();
            login.AccountInputField.text = phone;
            login.GotoChangePasswordViewBtn.onClick.Invoke();
            var view = TestHost.View<AccountChangePasswordView>();
            // Opened from a phone account, the view shows its code-sending part.
            Assert.True(Shown(view) && view.SendSmsContentGa.activeSelf);

            Agree(view.SendSmsBtn);
            view.SendSmsInputField.text = Code(phone);
            view.PasswordInputField.text = "Newpass12";
            view.ConfirmPasswordInputField.text = "Newpass12";
            // Sends the code and the new password. Success returns to the login view and shows the
            // expected message, and only the new password logs in afterwards.
            view.ConfirmChangePasswordBtn.onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => !Shown(view) && Shown(login)));
            Assert.True(TestHost.HasMessage("密码修改成功"));
            Assert.True(AccountSdkController.EmailOrPhoneLogin(phone, "Newpass12").Result.Item1);
        }

        [Fact]
        public void InformationViewFollowsStateAndConfigAndChangesTheEmail()
        {
            var sdk = TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Mixed, PasswordAuthAccountType.Email));
            var view = TestHost.View<AccountInformationView>();
            sdk.ShowAccountData();
            // Before any login, the view hides its buttons and the email row, and the device id
            // field shows the state's UniqueId.
            Assert.False(Shown(view.BtnContent));
            Assert.False(view.EmailInputField.transform.parent.gameObject.activeSelf);
            Assert.Equal(AccountStateManager.Instance.State.UniqueId, view.DeviceIdInputField.text);

            var phone = TestHost.NewAccount("Passw0rd1", phone: true);
            Assert.True(AccountSdkController.EmailOrPhoneLogin(phone, "Passw0rd1").Result.Item1);
            sdk.ShowAccountData();
            Assert.True(Shown(view.BtnContent) && Shown(view.LogOutBtn) && Shown(view.ChangeEmailBtn));
            // For a phone account under this config, only logout and change email are offered, and
            // the phone row shows the number.
            Assert.False(Shown(view.ChangePhoneBtn) || Shown(view.BindPhoneBtn) || Shown(view.BindGoogleBtn));
            Assert.True(view.PhoneNumberInputField.transform.parent.gameObject.activeSelf);
            Assert.Equal(phone, view.PhoneNumberInputField.text);
            Func<AccountSdkController.DataType, string, string> fix = (type, value) => type + ":" + value;
            // A FixDataString handler rewrites the displayed value. It receives the data type, so
            // the phone shows as "Phone:" plus the number. It is removed in finally because the
            // event is static.
            AccountInformationView.FixDataString += fix;
            try
            {
                sdk.ShowAccountData();
                Assert.Equal("Phone:" + phone, view.PhoneNumberInputField.text);
            }
            finally
            {
                AccountInformationView.FixDataString -= fix;
            }

            view.ChangeEmailBtn.onClick.Invoke();
            var change = TestHost.View<ChangeEmailView>();
            Assert.True(Shown(change) && !Shown(view));
            // The old email field is hidden, since the account has no email yet.
            Assert.False(Shown(change.EmailInputField));
            var email = TestHost.NewEmail();
            change.NewEmailInputField.text = email;
            change.ConfirmNewEmailInputField.text = "x" + email;
            change.ChangeEmailBtn.onClick.Invoke();
            // A confirmation that differs shows the mismatch mark and message and sends nothing.
            Assert.True(change.PasswordDiffGa.activeSelf && TestHost.HasMessage("两次输入邮箱不一致"));
            change.ConfirmNewEmailInputField.text = email;
            Agree(change.ChangeEmailBtn);
            Assert.True(TestHost.WaitUntil(() => !Shown(change)));
            // The email changes on the server only after the mailed link is followed.
            Assert.True(TestHost.Server.FollowLink(TestHost.Server.Outbox.LastLink(email)));
            Assert.Equal(email, TestHost.Server.FindAccount(phone).Email);
            // Back from the mail reader, the confirmed change is reported.
            UnityEngine.Application.SetFocus(true);
            // The dialog text is polled because the report follows the focus change
            // asynchronously.
            Assert.True(TestHost.WaitUntil(() => TestHost.LatestDialog()?.contentText.text == "账户修改成功"));
            TestHost.LatestDialog().AgreeBtn.onClick.Invoke();
        }

        [Fact]
        public void InformationViewBindsAPhoneRaisesBindEventsAndLogsOutThroughItsDialog()
        {
            var sdk = TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Mixed, PasswordAuthAccountType.Phone, "Google", "Apple"));
            int google = 0, apple = 0;
            // The legacy check is answered true for this test. All three handlers are removed in
            // finally because the events are static.
            Func<bool> legacy = () => true;
            Action onGoogle = () => google++, onApple = () => apple++;
            SdkEvents.OnGetLegencyAvailable += legacy;
            SdkEvents.OnClickBindGoogle += onGoogle;
            SdkEvents.OnClickBindApple += onApple;
            try
            {
                var view = TestHost.View<AccountInformationView>();
                var email = TestHost.NewAccount();
                Assert.True(AccountSdkController.EmailOrPhoneLogin(email, "Passw0rd1").Result.Item1);
                sdk.ShowAccountData();
                // An email account under this config is offered phone, Google and Apple binds, but
                // no change buttons.
                Assert.True(Shown(view.BindPhoneBtn) && Shown(view.BindGoogleBtn) && Shown(view.BindAppleBtn));
                Assert.False(Shown(view.ChangeEmailBtn) || Shown(view.ChangePhoneBtn));
                view.BindGoogleBtn.onClick.Invoke();
                // Each bind button only raises its SdkEvents event and closes the view, so the
                // view is reopened before the Apple button.
                sdk.ShowAccountData();
                view.BindAppleBtn.onClick.Invoke();
                Assert.Equal((1, 1), (google, apple));
                Assert.False(Shown(view));

                sdk.ShowAccountData();
                view.BindPhoneBtn.onClick.Invoke();
                var verify = TestHost.View<CommonPhoneVerifyView>();
                Assert.True(Shown(verify) && verify.BindPhoneImageGa.activeSelf && !verify.ChangePhoneImageGa.activeSelf);
                var phone = TestHost.NewPhone();
                verify.PhoneNumberInputField.text = phone;
                Agree(verify.transform.Find("Content/SmsContent/SendSmsBtn").GetComponent<Button>());
                verify.SmsInputField.text = Code(phone);
                // Verifying the code binds the phone to the logged-in account on the server and
                // closes the verify view.
                verify.transform.Find("Content/VerifySmsCodeBtn").GetComponent<Button>().onClick.Invoke();
                Assert.True(TestHost.WaitUntil(() => TestHost.Server.FindAccount(email).Phone == phone));
                Assert.False(Shown(verify));

                sdk.ShowAccountData();
                // Logout goes through a confirmation dialog. Agreeing logs out and closes the
                // view.
                Agree(view.LogOutBtn);
                Assert.False(AccountStateManager.Instance.HasLoggedIn);
                Assert.False(Shown(view));
            }
            finally
            {
                SdkEvents.OnGetLegencyAvailable -= legacy;
                SdkEvents.OnClickBindGoogle -= onGoogle;
                SdkEvents.OnClickBindApple -= onApple;
            }
        }

        [Fact]
        public void PhoneVerifyRefusesTheLastLoginAccountThenChangesThePhone()
        {
            var sdk = TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Mixed, PasswordAuthAccountType.Phone));
            var phone = TestHost.NewAccount("Passw0rd1", phone: true);
            var id = TestHost.Server.FindAccount(phone).Id;
            Assert.True(AccountSdkController.EmailOrPhoneLogin(phone, "Passw0rd1").Result.Item1);
            var view = TestHost.View<AccountInformationView>();
            sdk.ShowAccountData();
            // A phone account is offered change phone instead of bind phone.
            Assert.True(Shown(view.ChangePhoneBtn) && !Shown(view.BindPhoneBtn));
            view.ChangePhoneBtn.onClick.Invoke();
            sdk.ShowAccountData();
            // The view is shown again and the button pressed a second time before the verify view
            // is checked.
            view.ChangePhoneBtn.onClick.Invoke();
            var verify = TestHost.View<CommonPhoneVerifyView>();
            Assert.True(Shown(verify) && verify.ChangePhoneImageGa.activeSelf);
            var send = verify.transform.Find("Content/SmsContent/SendSmsBtn").GetComponent<Button>();

            verify.PhoneNumberInputField.text = phone;
            var before = TestHost.LatestDialog();
            send.onClick.Invoke();
            // Entering the account's own phone shows the expected message and opens no
            // confirmation dialog.
            Assert.True(TestHost.HasMessage("请修改不同的手机号"));
            Assert.Equal(before, TestHost.LatestDialog());

            var newPhone = TestHost.NewPhone();
            verify.PhoneNumberInputField.text = newPhone;
            Agree(send);
            verify.SmsInputField.text = Code(newPhone);
            verify.transform.Find("Content/VerifySmsCodeBtn").GetComponent<Button>().onClick.Invoke();
            Assert.True(TestHost.WaitUntil(() => TestHost.HasMessage("账户修改成功")));
            // The new phone belongs to the same account id.
            Assert.Equal(id, TestHost.Server.FindAccount(newPhone).Id);
            Thread.Sleep(500);
            // After a further 500 ms the success message has appeared exactly once, not repeated.
            lock (TestHost.Messages) Assert.Single(TestHost.Messages, m => m.Contains("账户修改成功"));
        }
    }
}
