/*
 * Drives the account login panel: InitView looks up every child widget by fixed path, wires the
 * click handlers and localizes labels once, and ShowView and HideView then reset that state each
 * time the panel opens or closes. ShowView reads the shared AccountStateManager to decide which
 * controls appear, may hide the panel again straight away when only OAuth login is allowed, and
 * may start an automatic login from cached credentials. Login, registration and password-change
 * clicks go through AccountSdkController or EventSystem broadcasts. When privacy consent is
 * required but the toggle is off, a login click plays a shake-and-blink coroutine instead of
 * logging in.
 */
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using BraroNia.Services.Accounts.Localize;
using System;
using System.Collections;
using BraroNia.Services.Accounts;

namespace BraroNia.Services.Accounts.Sdk.UI {
    public class AccountLoginView : BaseUIView {
        public InputField AccountInputField;
        public InputField PasswordInputField;
        public Button LoginBtn;
        public Button GotoPhoneRegisteViewBtn;
        public Button GotoChangePasswordViewBtn;
        public Button ExitBtn;
        public Button PasswordSeeBtn;
        public Button PasswordNotSeeBtn;
        AccountDropdown accountDropdown;
        public Toggle PrivacyPolicyToggle;
        public Button ShowPrivacyPolicyButton;

        public Transform content;

        /// <summary>
        /// Guards TwinkleRedStroke so a second click during the animation does not start an
        /// overlapping run that would jitter from an already-offset position.
        /// </summary>
        bool bShake = false;
        /// <summary>
        /// Every child is found by a fixed path under this transform, so a renamed or missing child
        /// makes the lookup chain throw here. base.InitView runs last, after all fields and
        /// listeners are set.
        /// </summary>
        public override void InitView() {
            content = this.transform.Find("AccountLoginContent");
            var accountContent = content.Find("AccountContent");
            AccountInputField = accountContent.Find("AccountInputField").GetComponent<InputField>();
            accountDropdown = accountContent.Find("AccountDropdown").GetOrAddComponent<AccountDropdown>();
            // Picking an entry in the dropdown copies that account string into the account field.
            accountDropdown.OnValueChange += (accountStr) => {
                AccountInputField.text = accountStr;
            };
            accountDropdown.TargetInputField = AccountInputField;
            var passwordContent = content.Find("PasswordContent");
            PasswordInputField = passwordContent.Find("PasswordInputField").GetComponent<InputField>();
            LoginBtn = content.Find("LoginBtn").GetComponent<Button>();
            var sundryContent = content.Find("SundryContent");
            GotoPhoneRegisteViewBtn = sundryContent.Find("GotoPhoneRegisteViewBtn").GetComponent<Button>();
            GotoChangePasswordViewBtn = sundryContent.Find("GotoChangePasswordViewBtn").GetComponent<Button>();
            ExitBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();
            // The exit button is hidden when the shared view state marks the login view as not
            // closable; the listener is still added below.
            if (!AccountStateManager.Instance.State.View.Closable) {
                ExitBtn.gameObject.SetActive(value: false);
            }
            PasswordSeeBtn = passwordContent.transform.Find("PasswordSeeBtn").GetComponent<Button>();
            PasswordNotSeeBtn = passwordContent.transform.Find("PasswordNotSeeBtn").GetComponent<Button>();

            // 隐私协议
            PrivacyPolicyToggle = content.Find("PrivacyTog").GetComponent<Toggle>();
            ShowPrivacyPolicyButton = PrivacyPolicyToggle.transform.Find("Button").GetComponent<Button>();


            LoginBtn.onClick.AddListener(ClickLoginBtn);
            GotoPhoneRegisteViewBtn.onClick.AddListener(ClickGotoPhoneRegisteViewBtn);
            GotoChangePasswordViewBtn.onClick.AddListener(ClickGotoChangePasswordViewBtn);
            ExitBtn.onClick.AddListener(ClickExitBtn);
            PasswordSeeBtn.onClick.AddListener(ClickPasswordSeeBtn);
            PasswordNotSeeBtn.onClick.AddListener(ClickPasswordNotSeeBtn);
            ShowPrivacyPolicyButton.onClick.AddListener(()=> {
                AccountStateManager.Instance.Events.ShowPrivacyPolicy();
            });

            // Turning the toggle on hides the red warning frame; turning it off does not show it
            // again, only the blink in TwinkleRedStroke does.
            PrivacyPolicyToggle.onValueChanged.AddListener((bool on) => {
                if (on) {
                    content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                }
            });
            // 汉化
            CloudSaveUiUtil.AddLocalize(this.transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/account_login");
            CloudSaveUiUtil.AddLocalize(AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/cell_number_or_email");
            CloudSaveUiUtil.AddLocalize(PasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/enter_password");
            CloudSaveUiUtil.AddLocalize(LoginBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/login");
            CloudSaveUiUtil.AddLocalize(GotoPhoneRegisteViewBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/cell_number_fast_registe");
            CloudSaveUiUtil.AddLocalize(GotoChangePasswordViewBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/forget_password");

            base.InitView();
        }
        public void OnDestroy() {
            // The dropdown's own OnDestroy is called here only when it is not active and enabled.
            if (!accountDropdown.isActiveAndEnabled) {
                accountDropdown.OnDestroy();
            }
        }
        /// <summary>
        /// The state is rebuilt on every show, after base.ShowView has run.
        /// </summary>
        public override void ShowView(params object[] objects) {
            base.ShowView(objects);
            var distro = AccountStateManager.Instance.Config?.Distro;
            // If Config, Distro or Profiles is null, the lifted comparison is false, so the
            // change-password button is hidden.
            GotoChangePasswordViewBtn.gameObject.SetActive(distro?.Profiles?.Password.Editable == EditableKind.Modifiable);
            Debug.Log(string.Format("set GotoChangePasswordViewBtn status: {0}", distro?.Profiles?.Password.Editable == EditableKind.Modifiable));
            PrivacyPolicyToggle.gameObject.SetActive(distro == null || distro.ShowPrivacyPolicy != PrivacyPolicyKind.NoShow);

            // If only login by OAuth, then only show login menu when has already logged in
            if (AccountStateManager.Instance.OnlyLoginByOAuth()) {
                if (!AccountStateManager.Instance.HasLoggedIn) {
                    base.HideView();
                    return;
                }
            }

            // An empty account field is filled from the dropdown's first entry; text the user
            // already typed is kept.
            if (string.IsNullOrEmpty(AccountInputField.text))  {
                accountDropdown.InvokeFirstValue();
            }
            
            // Consent is cleared on every show, so the user must tick the toggle again each time.
            // Resetting bShake lets a shake that never reached its end stop blocking later shakes.
            PrivacyPolicyToggle.isOn = false;
            bShake = false;

            // Automatic login needs all three: no current login, plus both a cached account and a
            // cached password that are non-empty.
            if (!AccountStateManager.Instance.HasLoggedIn && !string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessAccount) && !string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessPassword)) {
                AccountSdkController.DefaultLogin();
            }
        }

        public void AddUsedAccounts(string account) {
            accountDropdown.AddAccount(account);
        }
        /// <summary>
        /// Clearing the password and calling ClickPasswordSeeBtn means the next show starts with an
        /// empty, masked password field.
        /// </summary>
        public override void HideView(params object[] objects) {
            base.HideView(objects);
            PasswordInputField.text = string.Empty;
            ClickPasswordSeeBtn();
        }
        public void SetAccount(string account) {
            AccountInputField.text = account;
        }

        /// <summary>
        /// Six random jumps of up to 5 units on each axis, 0.03 s apart (about 0.18 s), then three
        /// off/on blinks of 0.4 s each (1.2 s). The original anchored position is captured first
        /// and restored after the jumps.
        /// </summary>
        IEnumerator TwinkleRedStroke() {
            if (!bShake) {
                bShake = true;
                Vector2 orgpos = content.GetComponent<RectTransform>().anchoredPosition;
                for (int i = 0; i < 6; i++) {
                    float offsetX = UnityEngine.Random.Range(-5f, 5f);
                    float offsetY = UnityEngine.Random.Range(-5f, 5f);
                    content.GetComponent<RectTransform>().anchoredPosition = new Vector2(orgpos.x + offsetX, orgpos.y + offsetY);
                    yield return new WaitForSeconds(0.03f);
                }

                content.GetComponent<RectTransform>().anchoredPosition = orgpos;

                for (int i = 0; i < 3; i++) {
                    content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.2f);
                    content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(true);
                    yield return new WaitForSeconds(0.2f);
                }
                // The blink ends with the frame visible only if consent is still missing.
                content.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(!PrivacyPolicyToggle.isOn);

                bShake = false;
            }
        }

        /// <summary>
        /// As in ShowView, a missing config or distro asks for consent.
        /// </summary>
        async void ClickLoginBtn() {
            // 隐私协议需要同意且红框闪烁
            if (AccountStateManager.Instance.Config?.Distro?.ShowPrivacyPolicy != PrivacyPolicyKind.NoShow
                && !PrivacyPolicyToggle.isOn) {
                StartCoroutine(TwinkleRedStroke());
                return;
            }
            // The await returns control to Unity while the request runs; only a true first tuple
            // item hides the view, so on failure the entered values stay.
            var result = await AccountSdkController.EmailOrPhoneLogin(AccountInputField.text, PasswordInputField.text);
            if (result.Item1) {
                HideView();
            }
            Debug.Log($"Login result is {result}");
        }
        void ClickGotoPhoneRegisteViewBtn() {
            // The registration check reads the "Password" grant type, cast to
            // PasswordAuthGrantType; with none, registration counts as disabled.
            if (((PasswordAuthGrantType)AccountStateManager.Instance.Config.Distro.GrantTypes.Find(grantType => grantType.Type == "Password"))?.AllowRegister.Disabled != false) {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "注册功能暂时关闭", 2);
                return;
            }
            HideView();
            EventSystem.Broadcast(NewUIEventEnum.OpenPhoneRegisteView);
        }
        void ClickGotoChangePasswordViewBtn() {
            HideView();
            // The current account text goes with the broadcast so the change-password view can
            // start from it.
            EventSystem.Broadcast(NewUIEventEnum.OpenChangeAccountPasswordView, AccountInputField.text);
        }
        void ClickExitBtn() {
            EventSystem.Broadcast(NewUIEventEnum.CloseLoginView);
        }

        void ClickPasswordSeeBtn() {
            UiUtil.SetInputFieldInvisible(PasswordInputField);
            PasswordSeeBtn.gameObject.SetActive(value: false);
            PasswordNotSeeBtn.gameObject.SetActive(value: true);
        }

        void ClickPasswordNotSeeBtn() {
            UiUtil.SetInputFieldVisible(PasswordInputField);
            PasswordSeeBtn.gameObject.SetActive(value: true);
            PasswordNotSeeBtn.gameObject.SetActive(value: false);
        }
    }

}
