/*
 * Drives a phone-number SMS verification dialog. InitView finds its child widgets by path, wires
 * the buttons, subscribes to the shared SMS countdown action and resumes a pending send cooldown,
 * then sets localized placeholders and input length limits. Sending goes through
 * AccountSdkController.SendSmsCode unless the number equals the last login account. Verifying
 * reports the outcome through VerifyPhoneResult and closes the dialog on success. HideView clears
 * the inputs and both callbacks, so subscribers must reattach each time the dialog is shown.
 */
using System;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class CommonPhoneVerifyView : BaseUIView
    {
        public GameObject ChangePhoneImageGa;
        public GameObject BindPhoneImageGa;
        public GameObject SercurityVerifyImageGa;
        private Text TitleText;
        private Text GuideText;
        private Text IntervalText;
        private Button ExitBtn;
        private Button SendSmsBtn;
        private Button VerifySmsCodeBtn;
        public InputField PhoneNumberInputField;
        public InputField SmsInputField;
        /// <summary>
        /// Receives the success flag and the entered phone number; HideView sets it to null, so a
        /// handler lasts for one showing only.
        /// </summary>
        public event Action<bool, string> VerifyPhoneResult;
        public event Action AfterHideView;
        /// <summary>
        /// Lets SetTitleGa show exactly one of the three title images; it is filled in InitView, so
        /// SetTitleGa needs InitView to have run first.
        /// </summary>
        private GameObject[] ImageGas;
        public Sprite NormalSprite;
        public Sprite HideSprite;

        public override void InitView()
        {
            var titleTran = transform.Find("Title");
            TitleText = titleTran.Find("Text").GetComponent<Text>();
            ExitBtn = titleTran.Find("ExitBtn").GetComponent<Button>();
            ChangePhoneImageGa = titleTran.Find("ChangePhoneImage").gameObject;
            BindPhoneImageGa = titleTran.Find("BindPhoneImage").gameObject;
            SercurityVerifyImageGa = titleTran.Find("SercurityVerifyImage").gameObject;
            ImageGas = new[] {ChangePhoneImageGa, BindPhoneImageGa, SercurityVerifyImageGa};

            var contentTran = transform.Find("Content");
            GuideText = contentTran.Find("GuideText").GetComponent<Text>();
            IntervalText = contentTran.Find("IntervalTextContent/IntervalText").GetComponent<Text>();
            SendSmsBtn = contentTran.Find("SmsContent/SendSmsBtn").GetComponent<Button>();
            VerifySmsCodeBtn = contentTran.Find("VerifySmsCodeBtn").GetComponent<Button>();
            PhoneNumberInputField = contentTran.Find("PhoneNumberInputField").GetComponent<InputField>();
            SmsInputField = contentTran.Find("SmsContent/SmsInputField").GetComponent<InputField>();
            // The button's normal sprite and its DisableImage sprite are captured here and passed
            // to ShowIntervalBtnText to switch the button's look during a cooldown.
            NormalSprite = SendSmsBtn.image.sprite;
            HideSprite = SendSmsBtn.transform.Find("DisableImage").GetComponent<Image>().sprite;

            ExitBtn.onClick.AddListener(ClickExitBtn);
            SendSmsBtn.onClick.AddListener(ClickSendSmsBtn);
            VerifySmsCodeBtn.onClick.AddListener(ClickVerifySmsCodeBtn);
            IntervalText.gameObject.SetActive(false);
            GuideText.gameObject.SetActive(false);
            // Paired with the unsubscribe in OnDestroy; without it the shared action would keep
            // calling into a destroyed view.
            CommonUiUtil.WaitSmsTextAction += ShowSmsIntervalText;
            // Resumes a cooldown left from an earlier send: if the tag is frozen until 40 seconds
            // from now, the countdown starts at 40. It is skipped when the button is already
            // non-interactable or the time has passed.
            var (isFreezed, unFreezeTime) = FrequentCheckUtil.GetUnFreezeTime(AccountSdkController.SENDSMSCODETAG);
            if (isFreezed)
            {
                if (SendSmsBtn.interactable)
                {
                    // Subtracted from DateTime.Now, so unFreezeTime is treated as local time.
                    var freezeTimeSpan = unFreezeTime - DateTime.Now;
                    if (freezeTimeSpan.TotalSeconds > 0)
                    {
                        ShowSmsIntervalText((float) freezeTimeSpan.TotalSeconds);
                    }
                }
            }

            CloudSaveUiUtil.AddLocalize(PhoneNumberInputField.transform.Find("Placeholder").GetComponent<Text>(),
                "cloudsave/cell_number");
            CloudSaveUiUtil.AddLocalize(SmsInputField.transform.Find("Placeholder").GetComponent<Text>(),
                "cloudsave/enter_verification_code");
            CloudSaveUiUtil.AddLocalize(SendSmsBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/send_sms");
            CloudSaveUiUtil.AddLocalize(VerifySmsCodeBtn.transform.Find("Text").GetComponent<Text>(),
                "cloudsave/verify_now");
            // Caps the phone number at 11 characters and the code at 6. Clearing the fields in
            // HideView also fires these listeners, with an empty string.
            PhoneNumberInputField.onValueChanged.AddListener(a => { UiUtil.LimitInputFieldLength(PhoneNumberInputField, a, 11); });
            SmsInputField.onValueChanged.AddListener(a => { UiUtil.LimitInputFieldLength(SmsInputField, a, 6); });
            base.InitView();
        }

        public void SetTitleGa(GameObject ga)
        {
            foreach (var imageGa in ImageGas)
            {
                // The match is by reference, so passing an object that is not one of the three
                // title images hides all of them.
                imageGa.gameObject.SetActive((ga == imageGa));
            }
        }

        public void OnDestroy()
        {
            CommonUiUtil.WaitSmsTextAction -= ShowSmsIntervalText;
        }

        private void ShowSmsIntervalText(float seconds)
        {
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, SendSmsBtn, null, NormalSprite, HideSprite);
        }

        private void ClickExitBtn()
        {
            HideView();
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
        }

        private async void ClickSendSmsBtn()
        {
            // Refuses to send a code to the account's current login number and shows a notice for
            // 4 seconds instead. The second argument is fallback text used when no network
            // localization is found.
            if (AccountStateManager.Instance.State.View.LastLoginAccount == PhoneNumberInputField.text)
            {
                var text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_phonenumber_different",
                    "请修改不同的手机号");
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, text, 4f);
            }
            else
            {
                await AccountSdkController.SendSmsCode(PhoneNumberInputField.text);
            }
        }

        private async void ClickVerifySmsCodeBtn()
        {
            var result = await AccountSdkController.VerifySmsCode(PhoneNumberInputField.text, SmsInputField.text);
            // Fires before HideView, because HideView nulls the event. The dialog stays open on
            // failure so the user can retry.
            VerifyPhoneResult?.Invoke(result.Item1, PhoneNumberInputField.text);
            if (result.Item1)
            {
                HideView();
            }
        }

        public CommonPhoneVerifyView SetTitleText(string text)
        {
            TitleText.text = text;
            return this;
        }

        public CommonPhoneVerifyView SetGuideText(string text)
        {
            GuideText.gameObject.SetActive(true);
            GuideText.text = text;
            return this;
        }

        public CommonPhoneVerifyView HideGuideText()
        {
            GuideText.gameObject.SetActive(false);
            return this;
        }

        public override void HideView(params object[] objects)
        {
            // Runs AfterHideView only after the inputs are cleared. The try/catch logs a throwing
            // handler so that AfterHideView is still nulled and runs once per subscription.
            base.HideView(objects);
            VerifyPhoneResult = null;
            PhoneNumberInputField.text = string.Empty;
            SmsInputField.text = string.Empty;
            try
            {
                AfterHideView?.Invoke();
            }
            catch (Exception e)
            {
                LogHelper.Instance.LogError($"CommonPhoneVerifyView AfterHideView Err {e}");
            }
            AfterHideView = null;
        }
    }
}
