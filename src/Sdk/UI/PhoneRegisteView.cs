/*
 * Runs a two-stage phone registration panel. The first stage takes a phone number, sends an SMS
 * code and checks it. The second stage takes a password and its confirmation and registers with
 * the number and code that passed the check. InitView finds every widget by child path, wires the
 * listeners and subscribes to three static actions, which OnDestroy removes. ShowView always
 * restarts at the first stage, and SetStep swaps which stage's transform is active. The close step
 * hides the view and broadcasts a request to open the login view.
 */
#region

using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.MEC;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class PhoneRegisteView : BaseUIView
    {
        /// <summary>
        /// SetStep maps VerifyCellPhone to showing Step1, SetPassword to showing Step2, and
        /// CloseStep to leaving the view.
        /// </summary>
        private enum TwoStep
        {
            CloseStep,
            VerifyCellPhone,
            SetPassword,
        }

        /// <summary>
        /// The public widget fields are overwritten in InitView by child lookups, so any values
        /// assigned in the inspector are replaced.
        /// </summary>
        public Button ReturnBtn;

        public Transform TwoStep1Tran;
        public Transform TwoStep2Tran;

        public InputField TwoStep1PhoneNumberInputField;
        public InputField TwoStep1SmsInputField;

        public Button TwoStep1SendSmsBtn;
        public Button TwoStep1ConfirmSmsBtn;
        public Text TwoStep1GuideText;

        public InputField TwoStep2PasswordInputField;
        public InputField TwoStep2ConfirmPasswordInputField;

        public Button TwoStep2PasswordSeeBtn;
        public Button TwoStep2PasswordNotSeeBtn;
        public Button TwoStep2SetPasswordBtn;

        public GameObject TwoStep2PasswordDiffGa;
        public GameObject TwoStep2ConfirmPasswordDiffGa;
        public Sprite NormalSprite;
        public Sprite HideSprite;

        public Toggle PrivacyPolicyToggle;
        public Button ShowPrivacyPolicyButton;

        private int _showStep;
        /// <summary>
        /// Holds a number only when SetRegisteViewAccount's phone check passes. ShowView uses it
        /// once to prefill the phone field, then clears it.
        /// </summary>
        private string suggestRegisteAccount;
        private TwoStep currentStep;

        /// <summary>
        /// Stops TwinkleRedStroke from running twice at once. Without it, a second run would
        /// capture an already shaken position as the origin and leave the panel displaced.
        /// </summary>
        private bool bShake = false;

        /// <summary>
        /// These are recorded only after VerifySmsCode succeeds, so registration sends the exact
        /// number and code that were verified rather than the current field text.
        /// </summary>
        private string lastVerifySuccessPhoneNumber;
        private string lastVerifySuccessVerificationCode;

        public override void InitView()
        {
            // The root is activated here because the stage transforms under it are toggled
            // individually by SetStep.
            var rootTran = transform.Find("TwoStepRegiste");
            ReturnBtn = transform.Find("Title/ExitBtn").GetComponent<Button>();
            ReturnBtn.onClick.AddListener(ClickReturnBtn);

            rootTran.gameObject.SetActive(true);

            TwoStep1Tran = rootTran.Find("Step1");
            TwoStep2Tran = rootTran.Find("Step2");

            TwoStep1PhoneNumberInputField = TwoStep1Tran.Find("PhoneNumberInputField").GetComponent<InputField>();

            TwoStep1SmsInputField = TwoStep1Tran.Find("SmsInputField").GetComponent<InputField>();

            TwoStep1SendSmsBtn = TwoStep1Tran.Find("SendSmsBtn").GetComponent<Button>();
            // Both looks of the send button are captured here. The countdown display later swaps
            // between the normal sprite and the disabled one.
            NormalSprite = TwoStep1SendSmsBtn.image.sprite;
            HideSprite = TwoStep1SendSmsBtn.transform.Find("DisableImage").GetComponent<Image>().sprite;

            TwoStep1ConfirmSmsBtn = TwoStep1Tran.Find("ConfirmSmsBtn").GetComponent<Button>();

            TwoStep1GuideText = TwoStep1Tran.Find("StepText").GetComponent<Text>();

            TwoStep2PasswordInputField = TwoStep2Tran.Find("PasswordInputField").GetComponent<InputField>();
            TwoStep2ConfirmPasswordInputField = TwoStep2Tran.Find("ConfirmPasswordInputField").GetComponent<InputField>();

            TwoStep2PasswordSeeBtn = TwoStep2Tran.transform.Find("See").GetComponent<Button>();
            TwoStep2PasswordNotSeeBtn = TwoStep2Tran.transform.Find("NotSee").GetComponent<Button>();

            TwoStep2SetPasswordBtn = TwoStep2Tran.Find("SetPasswordBtn").GetComponent<Button>();

            TwoStep2PasswordDiffGa = TwoStep2PasswordInputField.transform.Find("DiffImage").gameObject;
            TwoStep2ConfirmPasswordDiffGa = TwoStep2ConfirmPasswordInputField.transform.Find("DiffImage").gameObject;
            // The mismatch markers start hidden; PasswordDiffAction shows them briefly.
            TwoStep2PasswordDiffGa.gameObject.SetActive(false);
            TwoStep2ConfirmPasswordDiffGa.gameObject.SetActive(false);

            PrivacyPolicyToggle = TwoStep1Tran.Find("PrivacyTog").GetComponent<Toggle>();
            ShowPrivacyPolicyButton = PrivacyPolicyToggle.transform.Find("Button").GetComponent<Button>();
            // This listener only hides the red outline when the box is checked. The outline is
            // shown again only at the end of TwinkleRedStroke, and only if the box is still
            // unchecked.
            PrivacyPolicyToggle.onValueChanged.AddListener(on =>
            {
                if (on)
                {
                    TwoStep1Tran.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                }
            });
            // The toggle is hidden for ChinaMainland. Both SMS click handlers skip the consent
            // check for the same value, so a hidden toggle never blocks them.
            PrivacyPolicyToggle.gameObject.SetActive(AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.ChinaMainland);

            TwoStep1SendSmsBtn.onClick.AddListener(ClickTwoStep1SendSmsBtn);
            TwoStep1ConfirmSmsBtn.onClick.AddListener(ClickTwoStep1ConfirmSmsBtn);

            TwoStep2PasswordSeeBtn.onClick.AddListener(ClickTwoStep2PasswordSeeBtn);
            TwoStep2PasswordNotSeeBtn.onClick.AddListener(ClickTwoStep2PasswordNotSeeBtn);

            TwoStep2SetPasswordBtn.onClick.AddListener(ClickTwoStep2SetPasswordBtn);

            // These are static events, so they must be removed in OnDestroy. Otherwise the events
            // would keep calling into a destroyed view.
            CommonUiUtil.WaitSmsTextAction += ShowSmsIntervalText;

            CloudSaveUiUtil.SetRegisteViewAccountAction += SetRegisteViewAccount;

            CloudSaveUiUtil.PasswordDiffAction += PasswordDiffAction;

            ShowPrivacyPolicyButton.onClick.AddListener(() =>
            {
                AccountStateManager.Instance.Events.ShowPrivacyPolicy();
            });
            // This restores a send countdown that is still running. For example, an unfreeze time
            // 25 s ahead gives a dt of 25 s, so the button countdown starts at 25. It only runs
            // when the util reports a freeze and the button is currently interactable.
            var result = FrequentCheckUtil.GetUnFreezeTime(AccountSdkController.SENDSMSCODETAG);
            if (result.Item1 && TwoStep1SendSmsBtn.interactable)
            {
                var dt = result.Item2 - DateTime.Now;
                if (dt.TotalSeconds > 0)
                {
                    Debug.LogError((float)dt.TotalSeconds);
                    ShowSmsIntervalText((float)dt.TotalSeconds);
                }
            }
            transform.Find("Title/Text").GetComponent<Text>().AddLocalize("cloudsave/registe");
            TwoStep1PhoneNumberInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/enter_your_cell_phone");
            TwoStep1SmsInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/enter_verification_code");
            TwoStep1SendSmsBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/send_sms");
            TwoStep1ConfirmSmsBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/verify_now");
            TwoStep2Tran.Find("StepText").GetComponent<Text>().AddLocalize("cloudsave/input_phone_sms_password_step3");
            TwoStep2Tran.Find("GuideText").GetComponent<Text>().AddLocalize("account/password_len_invalid");
            TwoStep2SetPasswordBtn.transform.Find("Text").GetComponent<Text>().AddLocalize("cloudsave/registe");
            TwoStep2PasswordInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/enter_password");
            TwoStep2ConfirmPasswordInputField.transform.Find("Placeholder").GetComponent<Text>().AddLocalize("cloudsave/re_enter_password");

            // The phone number is capped at 11 characters and the SMS code at 6.
            TwoStep1PhoneNumberInputField.onValueChanged.AddListener(a => UiUtil.LimitInputFieldLength(TwoStep1PhoneNumberInputField, a, 11));
            TwoStep1SmsInputField.onValueChanged.AddListener(a => UiUtil.LimitInputFieldLength(TwoStep1SmsInputField, a, 6));

            // The base init runs last, after every widget is found and wired.
            base.InitView();
        }

        public void OnDestroy()
        {
            CommonUiUtil.WaitSmsTextAction -= ShowSmsIntervalText;
            CloudSaveUiUtil.SetRegisteViewAccountAction -= SetRegisteViewAccount;
            CloudSaveUiUtil.PasswordDiffAction -= PasswordDiffAction;
        }

        /// <summary>
        /// The countdown gets no separate text target (null) and only the send button and its two
        /// sprites.
        /// </summary>
        private void ShowSmsIntervalText(float seconds)
        {
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, this.TwoStep1SendSmsBtn, null, NormalSprite, HideSprite);
        }

        private void SetRegisteViewAccount(string account)
        {
            if (RegexUtil.IsPhoneNumber(account))
            {
                suggestRegisteAccount = account;
            }
        }

        /// <summary>
        /// This does nothing while the view is inactive. A second call within the 2 seconds does
        /// not extend the display, because the first delay still hides both markers.
        /// </summary>
        private void PasswordDiffAction()
        {
            if (this.Active)
            {
                TwoStep2PasswordDiffGa.gameObject.SetActive(true);
                TwoStep2ConfirmPasswordDiffGa.gameObject.SetActive(true);
                Timing.CallDelayed(2f, () =>
                {
                    TwoStep2PasswordDiffGa.gameObject.SetActive(false);
                    TwoStep2ConfirmPasswordDiffGa.gameObject.SetActive(false);
                });
            }
        }

        public override void ShowView(params object[] objects)
        {
            // Consent is cleared on every show, so it must be given again each time the view
            // opens.
            PrivacyPolicyToggle.isOn = false;
            bShake = false;
            SetStep(TwoStep.VerifyCellPhone);
            if (!string.IsNullOrEmpty(suggestRegisteAccount))
            {
                TwoStep1PhoneNumberInputField.text = suggestRegisteAccount;
                suggestRegisteAccount = null;
            }

            // The guide highlights the first stage. The second argument is the fallback text used
            // when no network localization is found.
            TwoStep1GuideText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/input_phone_sms_password_step1", "<b><color=#F57884>1.输入手机号</color></b>>2.输入验证码>3.设置密码");
            base.ShowView(objects);
        }

        /// <summary>
        /// Inputs and the verified number are cleared so nothing carries over to the next showing.
        /// Calling the See handler masks both password fields and resets the eye buttons.
        /// </summary>
        public override void HideView(params object[] objects)
        {
            base.HideView(objects);
            TwoStep1PhoneNumberInputField.text = string.Empty;
            TwoStep1SmsInputField.text = string.Empty;
            TwoStep2PasswordInputField.text = string.Empty;
            TwoStep2ConfirmPasswordInputField.text = string.Empty;

            this.lastVerifySuccessPhoneNumber = string.Empty;

            ClickTwoStep2PasswordSeeBtn();
        }

        /// <summary>
        /// The close branch hides the view and opens the login view but leaves currentStep
        /// unchanged; the next ShowView sets it to VerifyCellPhone.
        /// </summary>
        private void SetStep(TwoStep step)
        {
            if (step == TwoStep.SetPassword)
            {
                this.currentStep = TwoStep.SetPassword;
                TwoStep1Tran.gameObject.SetActive(false);
                TwoStep2Tran.gameObject.SetActive(true);
            }
            else if (step == TwoStep.VerifyCellPhone)
            {
                this.currentStep = TwoStep.VerifyCellPhone;
                TwoStep1Tran.gameObject.SetActive(true);
                TwoStep2Tran.gameObject.SetActive(false);
            }
            else if (step == TwoStep.CloseStep)
            {
                // Closing hides the view and opens the login view. currentStep is left unchanged,
                // and the next ShowView sets it to VerifyCellPhone.
                HideView();
                EventSystem.Broadcast(NewUIEventEnum.OpenLoginView, "");
            }
        }


        private void ClickReturnBtn()
        {
            SetStep(TwoStep.CloseStep);
        }

        /// <summary>
        /// The checks run in order: registration disabled in config, then missing consent, then the
        /// send request. Only on a successful send does the guide move its highlight to the second
        /// stage.
        /// </summary>
        private async void ClickTwoStep1SendSmsBtn()
        {
            if (AccountStateManager.Instance.Config.Distro.GrantTypes.GetPasswordAuth().AllowRegister.Disabled)
            {
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, "注册功能暂时关闭", 2);
                return;
            }

            if (AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.ChinaMainland && !PrivacyPolicyToggle.isOn)
            {
                StartCoroutine(TwinkleRedStroke());
                return;
            }

            var result = await AccountSdkController.SendSmsCode(TwoStep1PhoneNumberInputField.text);
            if (result.Item1)
            {
                TwoStep1GuideText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/input_phone_sms_password_step2", "1.输入手机号><b><color=#F57884>2.输入验证码</color></b>>3.设置密码");
            }

            Debug.Log($"ClickTwoStep1SendSmsBtn result is {result}");
        }

        /// <summary>
        /// The panel is shaken 6 times, 0.03 s apart, by random offsets within ±5 on each axis,
        /// about 0.18 s in total. Its position is then restored. The red outline blinks 3 times at
        /// 0.2 s per half, 1.2 s in total. At the end the outline stays visible only if the box is
        /// still unchecked.
        /// </summary>
        private IEnumerator TwinkleRedStroke()
        {
            if (!bShake)
            {
                bShake = true;
                var orgpos = TwoStep1Tran.parent.GetComponent<RectTransform>().anchoredPosition;
                for (var i = 0; i < 6; i++)
                {
                    var x = UnityEngine.Random.Range(-5f, 5f);
                    var y = UnityEngine.Random.Range(-5f, 5f);
                    TwoStep1Tran.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(orgpos.x + x, orgpos.y + y);
                    yield return new WaitForSeconds(0.03f);
                }

                TwoStep1Tran.parent.GetComponent<RectTransform>().anchoredPosition = orgpos;

                for (var i = 0; i < 3; i++)
                {
                    TwoStep1Tran.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.2f);
                    TwoStep1Tran.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(true);
                    yield return new WaitForSeconds(0.2f);
                }

                TwoStep1Tran.Find("PrivacyTog/Background_Red")?.gameObject.SetActive(!PrivacyPolicyToggle.isOn);
                bShake = false;
            }
        }

        /// <summary>
        /// Unlike sending, this handler does not check whether registration is disabled; it gates
        /// only on consent. On success it switches to the password stage and stores the number and
        /// code for registration.
        /// </summary>
        private async void ClickTwoStep1ConfirmSmsBtn()
        {
            if (AccountStateManager.Instance.Config.Distro.ShowPrivacyPolicy != PrivacyPolicyKind.ChinaMainland && !PrivacyPolicyToggle.isOn)
            {
                StartCoroutine(TwinkleRedStroke());
                return;
            }

            var result = await AccountSdkController.VerifySmsCode(TwoStep1PhoneNumberInputField.text, TwoStep1SmsInputField.text);
            if (result.Item1)
            {
                SetStep(TwoStep.SetPassword);
                lastVerifySuccessPhoneNumber = TwoStep1PhoneNumberInputField.text;
                lastVerifySuccessVerificationCode = TwoStep1SmsInputField.text;
            }

            Debug.Log($"ClickThreeStep2ConfirmSmsBtn result is {result}");
        }

        /// <summary>
        /// Both password entries are passed as typed, along with the stored number and code. On
        /// success the number is broadcast as a new account, then CloseStep hides the view and
        /// opens login.
        /// </summary>
        private async void ClickTwoStep2SetPasswordBtn()
        {
            var result = await AccountSdkController.PhoneRegiste(lastVerifySuccessPhoneNumber, lastVerifySuccessVerificationCode, TwoStep2PasswordInputField.text, TwoStep2ConfirmPasswordInputField.text);
            if (result.Item1)
            {
                EventSystem.Broadcast(NewUIEventEnum.AddUseAccount, lastVerifySuccessPhoneNumber);
                SetStep(TwoStep.CloseStep);
            }

            Debug.Log($"ClickTwoStep2SetPasswordBtn result is {result}");
        }

        /// <summary>
        /// This handler masks both password fields and swaps the visible eye button to NotSee.
        /// HideView also calls it so each showing starts masked.
        /// </summary>
        private void ClickTwoStep2PasswordSeeBtn()
        {
            UiUtil.SetInputFieldInvisible(TwoStep2PasswordInputField);
            UiUtil.SetInputFieldInvisible(TwoStep2ConfirmPasswordInputField);
            TwoStep2PasswordSeeBtn.gameObject.SetActive(false);
            TwoStep2PasswordNotSeeBtn.gameObject.SetActive(true);
        }

        /// <summary>
        /// This handler reverses the See handler: it unmasks both fields and shows the See button
        /// again.
        /// </summary>
        private void ClickTwoStep2PasswordNotSeeBtn()
        {
            UiUtil.SetInputFieldVisible(TwoStep2PasswordInputField);
            UiUtil.SetInputFieldVisible(TwoStep2ConfirmPasswordInputField);
            TwoStep2PasswordSeeBtn.gameObject.SetActive(true);
            TwoStep2PasswordNotSeeBtn.gameObject.SetActive(false);
        }
    }
}
