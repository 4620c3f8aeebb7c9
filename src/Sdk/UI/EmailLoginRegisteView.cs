/*
 * Drives an account panel with a login sub-view and a registration sub-view that share one title
 * bar, exit button and privacy-policy consent rule. InitView must run first: it resolves every
 * widget by fixed child path, wires button handlers and subscribes to global SDK events, which
 * OnDestroy later removes. ShowView resets the panel to the login sub-view with cleared fields and
 * may start an automatic login from cached credentials. Login and registration calls go through
 * AccountSdkController, but the panel closes itself only from OnLoginResult, when a login result
 * reports success.
 */
using System.Collections;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.MEC;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class EmailLoginRegisteView : BaseUIView
    {
        public Text TitleText;
        public Button ExitBtn;

        public Transform FirstInfoView;
        public Transform LoginView;

        public Transform RegisteView;
        public Button RegisteViewBtn;

        public InputField LoginEmailInputField;
        public InputField LoginPasswordInputField;
        public Button LoginBtn;

        public Button GotoChangePasswordBtn;

        public Button RegisteBtn;
        public InputField RegisteEmailInputField;
        public InputField RegistePasswordInputField;
        public InputField RegisteConfirmPasswordInputField;
        public Button RegistePasswordSeeBtn;
        public Button RegistePasswordNotSeeBtn;

        public Button LoginPasswordSeeBtn;
        public Button LoginPasswordNotSeeBtn;

        /// <summary>
        /// Found or added on the "AccountDropdown" child in InitView; picking an entry copies the
        /// chosen account string into the login email field.
        /// </summary>
        private AccountDropdown accountDropdown;

        public GameObject PasswordDiffGa;
        public GameObject ConfirmPasswordDiffGa;

        public Text ExplainText;
        public LongTouch InfoBtn;


        public Toggle LoginPrivacyPolicyToggle;
        public Button LoginShowPrivacyPolicyButton;
        public Toggle RegistePrivacyPolicyToggle;
        public Button RegisteShowPrivacyPolicyButton;

        /// <summary>
        /// Account offered by CloudSaveUiUtil.SetRegisteViewAccountAction, used once to prefill the
        /// registration email and then cleared.
        /// </summary>
        private string suggestRegisteAccount;
        /// <summary>
        /// Guard so that only one TwinkleRedStroke animation runs at a time; ShowView clears it.
        /// </summary>
        private bool bShake = false;

        /// <summary>
        /// True for any PrivacyPolicyKind other than Disabled; while true, login and registration
        /// are refused until the matching consent toggle is on.
        /// </summary>
        public bool ShowPrivacyPolicy => AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.Disabled;

        /// <summary>
        /// The "!= false" makes registration count as disabled both when AllowRegister.Disabled is
        /// true and when GetPasswordAuth() returns null: null != false evaluates to true. Only an
        /// explicit false enables registration.
        /// </summary>
        public bool DisabledRegister => AccountStateManager.Instance.Config.Distro.GrantTypes.GetPasswordAuth()?.AllowRegister.Disabled != false;

        /// <summary>
        /// Every Find path here must exist in the prefab, because a missing child makes
        /// GetComponent or Find throw on a null Transform before the remaining wiring runs.
        /// </summary>
        public override void InitView()
        {
            TitleText = transform.Find("Title/Text").GetComponent<Text>();
            ExitBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();
            // When the state says the view cannot be closed, the exit button is hidden.
            if (!AccountStateManager.Instance.State.View.Closable)
            {
                ExitBtn.gameObject.SetActive(false);
            }

            var emailLoginRegisteContent = transform.Find("EmailLoginRegisteContent");
            FirstInfoView = emailLoginRegisteContent.Find("FirstInfoView");
            LoginView = emailLoginRegisteContent.Find("LoginView");
            RegisteView = emailLoginRegisteContent.Find("RegisteView");

            RegisteViewBtn = LoginView.Find("RegisteViewBtn").GetComponent<Button>();

            accountDropdown = LoginView.Find("AccountDropdown").GetOrAddComponent<AccountDropdown>();
            LoginEmailInputField = LoginView.Find("LoginEmailInputField").GetComponent<InputField>();
            accountDropdown.TargetInputField = LoginEmailInputField;
            LoginPasswordInputField = LoginView.Find("LoginPasswordInputField").GetComponent<InputField>();
            GotoChangePasswordBtn = LoginView.transform.Find("GotoChangePasswordBtn").GetComponent<Button>();
            LoginPasswordSeeBtn = LoginView.transform.Find("See").GetComponent<Button>();
            LoginPasswordNotSeeBtn = LoginView.transform.Find("NotSee").GetComponent<Button>();

            LoginBtn = LoginView.Find("LoginBtn").GetComponent<Button>();

            var emailContent = RegisteView.Find("RegisteEmailContent");
            RegisteEmailInputField = emailContent.Find("RegisteEmailInputField").GetComponent<InputField>();
            ExplainText = emailContent.transform.Find("Explain").GetComponent<Text>();
            InfoBtn = emailContent.transform.Find("infoBtn").GetOrAddComponent<LongTouch>();

            var passwordContent = RegisteView.Find("RegistePasswordContent");
            RegistePasswordInputField = passwordContent.Find("RegistePasswordInputField").GetComponent<InputField>();

            RegisteConfirmPasswordInputField = RegisteView.Find("RegisteConfirmPasswordInputField").GetComponent<InputField>();
            RegisteBtn = RegisteView.Find("RegisteBtn").GetComponent<Button>();

            RegistePasswordSeeBtn = passwordContent.transform.Find("See").GetComponent<Button>();
            RegistePasswordNotSeeBtn = passwordContent.transform.Find("NotSee").GetComponent<Button>();

            PasswordDiffGa = RegistePasswordInputField.transform.Find("DiffImage").gameObject;
            ConfirmPasswordDiffGa = RegisteConfirmPasswordInputField.transform.Find("DiffImage").gameObject;

            LoginPrivacyPolicyToggle = LoginView.Find("PrivacyTog").GetComponent<Toggle>();
            LoginShowPrivacyPolicyButton = LoginPrivacyPolicyToggle.transform.Find("Button").GetComponent<Button>();
            RegistePrivacyPolicyToggle = RegisteView.Find("PrivacyTog").GetComponent<Toggle>();
            RegisteShowPrivacyPolicyButton = RegistePrivacyPolicyToggle.transform.Find("Button").GetComponent<Button>();

            // Turning consent on hides the red warning outline. Turning it off does not bring the
            // outline back; only TwinkleRedStroke shows it again.
            LoginPrivacyPolicyToggle.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    LoginView.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                }
            });

            RegistePrivacyPolicyToggle.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    RegisteView.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                }
            });

            LoginPrivacyPolicyToggle.gameObject.SetActive(ShowPrivacyPolicy);
            RegistePrivacyPolicyToggle.gameObject.SetActive(ShowPrivacyPolicy);

            // A null Config or null Profiles gives a null comparison result, which is not Allow,
            // so the forgot-password button stays hidden.
            GotoChangePasswordBtn.gameObject.SetActive(AccountStateManager.Instance.Config?.Distro.Profiles?.Password.Editable == EditableKind.Allow);

            PasswordDiffGa.gameObject.SetActive(false);
            ConfirmPasswordDiffGa.gameObject.SetActive(false);

            ExplainText.gameObject.SetActive(false);

            ExitBtn.onClick.AddListener(ClickExitBtn);
            RegisteViewBtn.onClick.AddListener(ClickRegisteViewBtn);
            LoginBtn.onClick.AddListener(ClickLoginBtn);
            GotoChangePasswordBtn.onClick.AddListener(ClickGotoChangePasswordBtn);
            LoginPasswordSeeBtn.onClick.AddListener(ClickLoginPasswordSeeBtn);
            LoginPasswordNotSeeBtn.onClick.AddListener(ClickLoginPasswordNotSeeBtn);
            RegistePasswordSeeBtn.onClick.AddListener(ClickRegistePasswordSeeBtn);
            RegistePasswordNotSeeBtn.onClick.AddListener(ClickRegistePasswordNotSeeBtn);
            RegisteBtn.onClick.AddListener(ClickRegisteBtn);
            InfoBtn.onLongTouch += ExplainTextLongTouchAction;
            accountDropdown.OnValueChange += (accountStr) =>
            {
                LoginEmailInputField.text = accountStr;
            };
            // These three are static events that keep a reference to this view, so OnDestroy must
            // remove the same handlers.
            SdkEvents.LoginResultAction += OnLoginResult;
            CloudSaveUiUtil.SetRegisteViewAccountAction += SetRegisteViewAccount;
            CloudSaveUiUtil.PasswordDiffAction += PasswordDiffAction;
            LoginShowPrivacyPolicyButton.onClick.AddListener(() =>
            {
                AccountStateManager.Instance.Events.ShowPrivacyPolicy();
            });
            RegisteShowPrivacyPolicyButton.onClick.AddListener(() =>
            {
                AccountStateManager.Instance.Events.ShowPrivacyPolicy();
            });

            CloudSaveUiUtil.AddLocalize(LoginEmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/email");
            CloudSaveUiUtil.AddLocalize(LoginPasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/password");
            CloudSaveUiUtil.AddLocalize(GotoChangePasswordBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/forget_password");
            CloudSaveUiUtil.AddLocalize(RegisteViewBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/registe");
            CloudSaveUiUtil.AddLocalize(LoginBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/login");
            CloudSaveUiUtil.AddLocalize(RegisteEmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/email");
            CloudSaveUiUtil.AddLocalize(RegistePasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/password");
            CloudSaveUiUtil.AddLocalize(RegisteConfirmPasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/re_enter_password");
            CloudSaveUiUtil.AddLocalize(RegisteBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/registe");

            // Called last, so the base class sees a view whose widgets and handlers are already
            // set up.
            base.InitView();
        }

        public void OnDestroy()
        {
            SdkEvents.LoginResultAction -= OnLoginResult;
            CloudSaveUiUtil.SetRegisteViewAccountAction -= SetRegisteViewAccount;
            CloudSaveUiUtil.PasswordDiffAction -= PasswordDiffAction;
            // The dropdown's OnDestroy is called explicitly only when the dropdown is not active
            // and enabled at the moment this view is destroyed.
            if (!accountDropdown.isActiveAndEnabled)
            {
                accountDropdown.OnDestroy();
            }
        }

        /// <summary>
        /// Receives every login result published through SdkEvents, including automatic logins
        /// started by ShowView, and hides the panel only on success; failures leave it open.
        /// </summary>
        private void OnLoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> loginEventResult)
        {
            if (loginEventResult.IsOk())
            {
                HideView();
            }
        }

        private void ExplainTextLongTouchAction(bool isLongTouch)
        {
            if (isLongTouch)
            {
                // The second argument is the fallback text used for this localization key.
                ExplainText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_registe_tips1", "账号仅支持邮箱输入，且确保为有效正确的邮箱");
                ExplainText.gameObject.SetActive(true);
            }
            else
            {
                ExplainText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only stores the value; it takes effect on the next ClickRegisteViewBtn.
        /// </summary>
        private void SetRegisteViewAccount(string account)
        {
            suggestRegisteAccount = account;
        }

        /// <summary>
        /// Raised from outside to flag mismatched passwords. When the view is active, both fields'
        /// DiffImage markers show for 2 seconds through the MEC Timing delay and then hide. When
        /// the view is inactive, nothing happens.
        /// </summary>
        private void PasswordDiffAction()
        {
            if (Active)
            {
                PasswordDiffGa.gameObject.SetActive(true);
                ConfirmPasswordDiffGa.gameObject.SetActive(true);
                Timing.CallDelayed(2f, () =>
                {
                    PasswordDiffGa.gameObject.SetActive(false);
                    ConfirmPasswordDiffGa.gameObject.SetActive(false);
                });
            }
        }

        public void SetAccount(string account)
        {
            LoginEmailInputField.text = account;
        }

        public void AddUsedAccounts(string account)
        {
            accountDropdown.AddAccount(account);
        }

        /// <summary>
        /// Acts as a back button: from the registration sub-view it returns to login, and only from
        /// the login sub-view does it broadcast the close event.
        /// </summary>
        private void ClickExitBtn()
        {
            if (LoginView.gameObject.activeInHierarchy)
            {
                EventSystem.Broadcast(NewUIEventEnum.CloseCloudSaveView, false);
            }
            else
            {
                ClickLoginViewBtn();
            }
        }

        /// <summary>
        /// When registration is disabled, it shows a 2-second message and the sub-views stay
        /// unchanged.
        /// </summary>
        private void ClickRegisteViewBtn()
        {
            if (DisabledRegister)
            {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "注册功能暂时关闭", 2f);
                return;
            }
            RegisteView.gameObject.SetActive(true);
            LoginView.gameObject.SetActive(false);

            // A pending suggestion replaces whatever is typed in the registration email field; it
            // is cleared afterwards so later visits keep the user's own input.
            if (!string.IsNullOrEmpty(suggestRegisteAccount))
            {
                RegisteEmailInputField.text = suggestRegisteAccount;
                suggestRegisteAccount = null;
            }

            TitleText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/registe", "注册");
        }

        private void ClickLoginViewBtn()
        {
            RegisteView.gameObject.SetActive(false);
            LoginView.gameObject.SetActive(true);
            TitleText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/login", "登录");
        }

        /// <summary>
        /// InvokeFirstValue lets the dropdown push its first account into the login email field
        /// through OnValueChange, while every password and registration field is emptied.
        /// </summary>
        private void InitInputField()
        {
            accountDropdown.InvokeFirstValue();
            LoginPasswordInputField.text = string.Empty;
            RegisteEmailInputField.text = string.Empty;
            RegistePasswordInputField.text = string.Empty;
            RegisteConfirmPasswordInputField.text = string.Empty;
        }

        public override void ShowView(params object[] objects)
        {
            base.ShowView(objects);


            // If only OAuth login is allowed and nobody is logged in yet, the view is hidden right
            // after base.ShowView, and none of the resets below run.
            if (AccountStateManager.Instance.OnlyLoginByOAuth() && !AccountStateManager.Instance.HasLoggedIn)
            {
                base.HideView();
                return;
            }

            ClickLoginViewBtn();

            InitInputField();
            // Automatic login starts only when no one is logged in and both the cached account and
            // the cached password are non-empty; its outcome returns through OnLoginResult.
            if (!AccountStateManager.Instance.HasLoggedIn &&
                !string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessAccount) &&
                !string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessPassword)
                )
            {
                AccountSdkController.DefaultLogin();
            }

            // Recomputed on every show, unlike the one-time setup in InitView, so the button
            // follows the current password-editing config.
            GotoChangePasswordBtn.gameObject.SetActive(AccountStateManager.Instance.Config?.Distro.Profiles?.Password.Editable == EditableKind.Allow);

            // Consent has to be given again each time the panel opens.
            LoginPrivacyPolicyToggle.isOn = false;
            RegistePrivacyPolicyToggle.isOn = false;
            bShake = false;
        }

        /// <summary>
        /// Passwords are cleared and both password groups are masked again (the "See" handlers
        /// mask), so a reopened panel never shows a previous password in plain text.
        /// </summary>
        public override void HideView(params object[] objects)
        {
            base.HideView(objects);
            LoginPasswordInputField.text = string.Empty;
            RegistePasswordInputField.text = string.Empty;
            RegisteConfirmPasswordInputField.text = string.Empty;
            ClickLoginPasswordSeeBtn();
            ClickRegistePasswordSeeBtn();
        }

        /// <summary>
        /// Runs two phases and does nothing if a run is already in progress. First, six jitters of
        /// the sub-views' shared parent, each offset by up to ±5 in x and y and held 0.03 s, so
        /// about 0.18 s. Then the red outline blinks off and on three times at 0.2 s steps, about
        /// 1.2 s.
        /// </summary>
        IEnumerator TwinkleRedStroke(bool isLoginView)
        {
            if (!bShake)
            {
                bShake = true;
                var targetView = LoginView;
                var targetToggle = LoginPrivacyPolicyToggle;
                if (!isLoginView)
                {
                    targetView = RegisteView;
                    targetToggle = RegistePrivacyPolicyToggle;
                }
                // The position is saved before jittering and restored afterwards, so repeated
                // warnings do not drift the layout.
                var orgpos = targetView.parent.GetComponent<RectTransform>().anchoredPosition;
                for (int i = 0; i < 6; i++)
                {
                    float changeX = Random.Range(-5.0f, 5.0f);
                    float changeY = Random.Range(-5.0f, 5.0f);
                    targetView.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(orgpos.x + changeX, orgpos.y + changeY);
                    yield return new WaitForSeconds(0.03f);
                }
                targetView.parent.GetComponent<RectTransform>().anchoredPosition = orgpos;
                for (int i = 0; i < 3; i++)
                {
                    targetView.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.2f);
                    targetView.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(true);
                    yield return new WaitForSeconds(0.2f);
                }
                // The outline stays visible only if the toggle is still off once the blinking
                // ends.
                targetView.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(!targetToggle.isOn);
                bShake = false;
            }
        }

        /// <summary>
        /// async void on a UI click: the tuple result is only logged here, and closing the panel is
        /// left to OnLoginResult.
        /// </summary>
        private async void ClickLoginBtn()
        {
            // Without consent, the warning animation plays and no login request is made.
            if (ShowPrivacyPolicy && !LoginPrivacyPolicyToggle.isOn)
            {
                StartCoroutine(TwinkleRedStroke(true));
                return;
            }

            var (result, msg) = await AccountSdkController.EmailOrPhoneLogin(LoginEmailInputField.text, LoginPasswordInputField.text);
            Debug.Log($"Login result is {(result, msg)}");
        }

        private void ClickGotoChangePasswordBtn()
        {
            // The typed email and a false flag go with the broadcast that opens the
            // change-password view, after this panel hides.
            HideView();
            EventSystem.Broadcast(NewUIEventEnum.OpenChangeAccountPasswordView, LoginEmailInputField.text, false);
        }

        /// <summary>
        /// Despite the name, this masks the login password and swaps in the NotSee button. HideView
        /// also calls it to reset the masked state.
        /// </summary>
        private void ClickLoginPasswordSeeBtn()
        {
            UiUtil.SetInputFieldInvisible(LoginPasswordInputField);
            LoginPasswordSeeBtn.gameObject.SetActive(false);
            LoginPasswordNotSeeBtn.gameObject.SetActive(true);
        }

        private void ClickLoginPasswordNotSeeBtn()
        {
            UiUtil.SetInputFieldVisible(LoginPasswordInputField);
            LoginPasswordSeeBtn.gameObject.SetActive(true);
            LoginPasswordNotSeeBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Masks and unmasks both registration password fields together, so the two fields always
        /// share one visibility state.
        /// </summary>
        private void ClickRegistePasswordSeeBtn()
        {
            UiUtil.SetInputFieldInvisible(RegistePasswordInputField);
            UiUtil.SetInputFieldInvisible(RegisteConfirmPasswordInputField);
            RegistePasswordSeeBtn.gameObject.SetActive(false);
            RegistePasswordNotSeeBtn.gameObject.SetActive(true);
        }

        private void ClickRegistePasswordNotSeeBtn()
        {
            UiUtil.SetInputFieldVisible(RegistePasswordInputField);
            UiUtil.SetInputFieldVisible(RegisteConfirmPasswordInputField);
            RegistePasswordSeeBtn.gameObject.SetActive(true);
            RegistePasswordNotSeeBtn.gameObject.SetActive(false);
        }

        private async void ClickRegisteBtn()
        {
            // Checked again here as well as when the sub-view opens, so the disabled-registration
            // message still appears if registration is switched off while this sub-view is
            // showing.
            if (DisabledRegister)
            {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "注册功能暂时关闭", 2f);
                return;
            }
            if (ShowPrivacyPolicy && !RegistePrivacyPolicyToggle.isOn)
            {
                StartCoroutine(TwinkleRedStroke(false));
                return;
            }

            var (isSuccess, msg) = await AccountSdkController.EmailRegiste(
                RegisteEmailInputField.text,
                "",
                RegistePasswordInputField.text,
                RegisteConfirmPasswordInputField.text
            );

            // On success the panel returns to the login sub-view and copies the newly registered
            // email into the login email field. On failure the registration sub-view stays open
            // with its input unchanged.
            if (isSuccess)
            {
                ClickLoginViewBtn();
                LoginEmailInputField.text = RegisteEmailInputField.text;
            }
            Debug.Log($"ClickRegisteBtn result is {(isSuccess, msg)}");
        }
    }
}
