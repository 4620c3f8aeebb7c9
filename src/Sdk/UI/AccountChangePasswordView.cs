/*
 * Drives the reset password panel. InitView binds child widgets by hierarchy path, wires the
 * buttons, subscribes to shared static UI callbacks and sets localized texts; OnDestroy removes
 * those subscriptions. Typing an account reveals the SMS code row only for phone numbers, and only
 * when phone login is allowed. Sending a code and changing the password are delegated to
 * AccountSdkController. After a successful change or on exit, the panel hides and clears its
 * fields, then opens the login view when signed out or the data view when signed in.
 */
using System;
using BraroNia.Services.Accounts.MEC;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LoginType = BraroNia.Services.UserAuthService.LoginType;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class AccountChangePasswordView : BaseUIView
    {
        public Button ExitBtn;
        public Button SendSmsBtn;
        public Button ConfirmChangePasswordBtn;
        public GameObject SendSmsContentGa;
        public InputField AccountInputField;
        public InputField SendSmsInputField;
        public InputField PasswordInputField;
        public InputField ConfirmPasswordInputField;
        public Button PasswordSeeBtn;
        public Button PasswordNotSeeBtn;
        public GameObject PasswordDiffGa;
        public GameObject ConfirmPasswordDiffGa;
        /// <summary>
        /// Set from the account text on each change. It stays at its default when phone login is
        /// not accepted, because the listener is then never attached.
        /// </summary>
        LoginType AccountType;

        /// <summary>
        /// Normal and disabled looks of the send code button, handed to the cooldown display.
        /// </summary>
        public Sprite NormalSprite;
        public Sprite HideSprite;


        public override void InitView()
        {
            // These paths must match the prefab hierarchy. A missing child makes Find return null,
            // and the GetComponent call on it then throws.
            this.ExitBtn = this.transform.Find("Title/ExitBtn").GetComponent<Button>();
            var contentTra = this.transform.Find("Content");
            this.ConfirmChangePasswordBtn = contentTra.Find("ConfirmChangePasswordBtn").GetComponent<Button>();
            this.AccountInputField = contentTra.Find("AccountInputField").GetComponent<InputField>();
            this.SendSmsContentGa = contentTra.Find("SendSmsContent").gameObject;
            this.SendSmsInputField = SendSmsContentGa.transform.Find("SmsInputField").GetComponent<InputField>();
            this.SendSmsBtn = SendSmsContentGa.transform.Find("SendSmsBtn").GetComponent<Button>();
            var passwordTra = contentTra.Find("PasswordContent");
            this.PasswordInputField = passwordTra.Find("PasswordInputField").GetComponent<InputField>();
            this.ConfirmPasswordInputField = contentTra.Find("ConfirmPasswordInputField").GetComponent<InputField>();
            this.PasswordDiffGa = PasswordInputField.transform.Find("DiffImage").gameObject;
            this.ConfirmPasswordDiffGa = ConfirmPasswordInputField.transform.Find("DiffImage").gameObject;
            this.PasswordSeeBtn = passwordTra.transform.Find("See").GetComponent<Button>();
            this.PasswordNotSeeBtn = passwordTra.transform.Find("NotSee").GetComponent<Button>();
            // Both sprites are read after SendSmsBtn is found; the disabled look comes from a
            // DisableImage child of the button.
            this.NormalSprite = SendSmsBtn.image.sprite;
            this.HideSprite = SendSmsBtn.transform.Find("DisableImage").GetComponent<Image>().sprite;

            // Without phone login the account field gets no listener, so the SMS row hidden below
            // never appears and the panel works as e-mail only.
            if (AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Phone))
            {
                AccountInputField.onValueChanged.AddListener((AccountValueChange));
            }
            ExitBtn.onClick.AddListener((ClickExitBtn));
            ConfirmChangePasswordBtn.onClick.AddListener((ClickConfirmChangePasswordBtn));
            SendSmsBtn.onClick.AddListener((ClickSendSmsBtn));
            this.PasswordSeeBtn.onClick.AddListener((ClickPasswordSeeBtn));
            this.PasswordNotSeeBtn.onClick.AddListener((ClickPasswordNotSeeBtn));

            this.SendSmsContentGa.SetActive(false);
            // These are static events, so OnDestroy must remove both handlers or a destroyed view
            // stays subscribed.
            CommonUiUtil.WaitSmsTextAction += ShowSmsIntervalText;
            CloudSaveUiUtil.PasswordDiffAction += PasswordDiffAction;
            this.PasswordDiffGa.gameObject.SetActive(false);
            this.ConfirmPasswordDiffGa.gameObject.SetActive(false);
            // Restores a running send code cooldown when the panel is built. For example, an
            // unfreeze time 45 seconds ahead gives 45 remaining seconds to the countdown. A time
            // already past gives a negative span and is skipped.
            var wait = FrequentCheckUtil.GetUnFreezeTime(AccountSdkController.SENDSMSCODETAG);
            if (wait.isFrequent && SendSmsBtn.interactable)
            {
                var remainsTime = wait.unFreezeTime - DateTime.Now;
                if (remainsTime.TotalSeconds > 0)
                {
                    ShowSmsIntervalText((float)remainsTime.TotalSeconds);
                }
            }

            CloudSaveUiUtil.AddLocalize(this.transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/reset_password");
            // The account placeholder mentions phone numbers only when phone login is allowed.
            if (AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Phone))
            {
                CloudSaveUiUtil.AddLocalize(this.AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/cell_number_or_email");
            }
            else
            {
                CloudSaveUiUtil.AddLocalize(this.AccountInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/email");
            }
            CloudSaveUiUtil.AddLocalize(this.SendSmsInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/enter_verification_code");
            CloudSaveUiUtil.AddLocalize(this.SendSmsBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/send_sms");
            CloudSaveUiUtil.AddLocalize(this.PasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/password");
            CloudSaveUiUtil.AddLocalize(this.ConfirmPasswordInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/re_enter_password");
            CloudSaveUiUtil.AddLocalize(this.ConfirmChangePasswordBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/reset_password");
           
            SendSmsInputField.onValueChanged.AddListener((a) =>
            {
                // Keeps the verification code to at most 6 characters as it is typed.
                UiUtil.LimitInputFieldLength(SendSmsInputField,a,6);
            }); 
            base.InitView();
        }

        public void OnDestroy()
        {
            CommonUiUtil.WaitSmsTextAction -= ShowSmsIntervalText;
            CloudSaveUiUtil.PasswordDiffAction -= PasswordDiffAction;

        }

        /// <summary>
        /// Receives the remaining cooldown in seconds and lets the shared helper show the countdown
        /// on the send code button, with no text field passed.
        /// </summary>
        void ShowSmsIntervalText(float seconds)
        {
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, this.SendSmsBtn, null, NormalSprite, HideSprite);
        }

        /// <summary>
        /// Raised from shared code after a password mismatch. An inactive view ignores it;
        /// otherwise both mismatch marks show for 2 seconds through a delayed MEC call.
        /// </summary>
        void PasswordDiffAction()
        {
            if (this.Active)
            {
                this.PasswordDiffGa.gameObject.SetActive(true);
                this.ConfirmPasswordDiffGa.gameObject.SetActive(true);
                Timing.CallDelayed(2.0f, () =>
                {
                    this.PasswordDiffGa.gameObject.SetActive(false);
                    this.ConfirmPasswordDiffGa.gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Hides first, which clears the fields. A signed-out user then returns to the login view
        /// with an empty account; a signed-in user goes to the data view.
        /// </summary>
        void ClickExitBtn()
        {
            this.HideView();
            if (AccountStateManager.Instance.State.Status == LoginStatus.UnLogin)
            {
                EventSystem.Broadcast<string>(NewUIEventEnum.OpenLoginView, "");
            }
            else
            {
                AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
            }

        }
        async void ClickConfirmChangePasswordBtn()
        {
            // The controller checks the inputs and performs the change. On failure the panel stays
            // open with what the user typed.
            var (success, _) = await AccountSdkController.CommonChangePassword(AccountInputField.text,
                PasswordInputField.text,
                ConfirmPasswordInputField.text,
                SendSmsInputField.text);
            if (!success)
            {
                return;
            }
            // HideView clears every field, so the account is copied before it.
            var account = AccountInputField.text;
            this.HideView();
            // A signed-out user lands on the login view prefilled with the account just reset.
            if (AccountStateManager.Instance.State.Status == LoginStatus.UnLogin)
            {
                EventSystem.Broadcast<string>(NewUIEventEnum.OpenLoginView, account);
            }
            else
            {
                AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
            }
        }

        private async void ClickSendSmsBtn()
        {
            // The raw account text goes to the controller, which sends the code.
            await AccountSdkController.SendSmsCode(this.AccountInputField.text);
        }

        public override void ShowView(params object[] objects)
        {
            base.ShowView(objects);
            // The first argument prefills the account; a non-string argument leaves it null.
            // Signed-in users get a read-only account field, while signed-out users can type any
            // account.
            this.AccountInputField.text = objects[0] as string;
            if (AccountStateManager.Instance.State.Status == LoginStatus.LoggedIn)
            {
                this.AccountInputField.readOnly = true;
            }
            else
            {
                this.AccountInputField.readOnly = false;
            }
        }

        public override void HideView(params object[] objects)
        {
            // Clears every input after the base hide, so each opening starts empty apart from what
            // ShowView prefills.
            base.HideView(objects);
            this.AccountInputField.text = string.Empty;
            this.SendSmsInputField.text = string.Empty;
            this.PasswordInputField.text = string.Empty;
            this.ConfirmPasswordInputField.text = string.Empty;
        }

        /// <summary>
        /// The See button masks both password fields and swaps itself for NotSee;
        /// ClickPasswordNotSeeBtn reverses both steps. After either click, exactly one of the two
        /// buttons is shown.
        /// </summary>
        void ClickPasswordSeeBtn()
        {
            UiUtil.SetInputFieldInvisible(this.PasswordInputField);
            UiUtil.SetInputFieldInvisible(this.ConfirmPasswordInputField);
            this.PasswordSeeBtn.gameObject.SetActive(false);
            this.PasswordNotSeeBtn.gameObject.SetActive(true);
        }
        void ClickPasswordNotSeeBtn()
        {
            UiUtil.SetInputFieldVisible(this.PasswordInputField);
            UiUtil.SetInputFieldVisible(this.ConfirmPasswordInputField);
            this.PasswordSeeBtn.gameObject.SetActive(true);
            this.PasswordNotSeeBtn.gameObject.SetActive(false);
        }

        private void AccountValueChange(string value)
        {
            // Phone is tested before e-mail, so a value matching both patterns counts as a phone
            // number and shows the SMS row.
            if (RegexUtil.IsPhoneNumber(value))
            {
                this.AccountType = LoginType.Phone;
                this.SendSmsContentGa.SetActive(true);
            }
            else if (RegexUtil.IsEmail(value))
            {
                this.AccountType = LoginType.Email;
                this.SendSmsContentGa.SetActive(false);
            }
            else
            {
                this.AccountType = LoginType.Unknown;
                this.SendSmsContentGa.SetActive(false);
            }
        }
    }
}
