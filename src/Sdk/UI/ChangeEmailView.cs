/*
 * Runs the change-email panel: the current address is shown read-only when the user has one, and
 * two new-address fields must match before AccountSdkController.EmailChangeAccount is called. A
 * mismatch shows red markers for two seconds and a localized tip instead of calling the
 * controller. The view closes only when the controller reports success; closing clears both
 * new-address fields but not the current one.
 */
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using System;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.MEC;
namespace BraroNia.Services.Accounts.Sdk.UI {
    public class ChangeEmailView : BaseUIView {
        public InputField EmailInputField;

        public InputField NewEmailInputField;

        public InputField ConfirmNewEmailInputField;
        public Button ExitBtn;

        public Button ChangeEmailBtn;

        public GameObject PasswordDiffGa;

        public GameObject ConfirmPasswordDiffGa;
        public override void InitView() {
            // PasswordDiffGa and ConfirmPasswordDiffGa below are the new-email mismatch markers.
            var changeEmailContent = base.transform.Find("EmailLoginRegisteContent/Content");

            EmailInputField = changeEmailContent.Find("EmailInputField").GetComponent<InputField>();
            NewEmailInputField = changeEmailContent.Find("NewEmailInputField").GetComponent<InputField>();

            ConfirmNewEmailInputField = changeEmailContent.Find("ConfirmNewEmailInputField").GetComponent<InputField>();

             ExitBtn = base.transform.Find("Title/ExitBtn").GetComponent<Button>();
            ChangeEmailBtn = changeEmailContent.Find("ChangeEmailBtn").GetComponent<Button>();

             PasswordDiffGa = NewEmailInputField.transform.Find("DiffImage").gameObject;
            ConfirmPasswordDiffGa = ConfirmNewEmailInputField.transform.Find("DiffImage").gameObject;
            // The markers start hidden and are shown only by a failed match in
            // ClickChangeEmailBtn.
            PasswordDiffGa.gameObject.SetActive(false); ;
            ConfirmPasswordDiffGa.gameObject.SetActive(false);

            ExitBtn.onClick.AddListener(ClickExitBtn);
            ChangeEmailBtn.onClick.AddListener(ClickChangeEmailBtn);
            // 汉化
            CloudSaveUiUtil.AddLocalize(transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/change_email");
            CloudSaveUiUtil.AddLocalize(EmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/currect_email");

            CloudSaveUiUtil.AddLocalize(NewEmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/new_email");
            CloudSaveUiUtil.AddLocalize(ConfirmNewEmailInputField.transform.Find("Placeholder").GetComponent<Text>(), "cloudsave/re_enter_new_email");
            CloudSaveUiUtil.AddLocalize(ChangeEmailBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/change_email");
            base.InitView();
        }
       
        public override void ShowView(params object[] objects) {
            // With no stored email the current-email field is hidden rather than left empty; it is
            // set up before base.ShowView runs.
            if (String.IsNullOrEmpty(AccountStateManager.Instance.State.User.Email)) {
                EmailInputField.gameObject.SetActive(false);
            }
            else {
                EmailInputField.text = AccountStateManager.Instance.State.User.Email;
                EmailInputField.gameObject.SetActive(true);
            }
            base.ShowView(objects);
        }

        void ClickExitBtn() {
            HideView();
            // Closing goes back through the UI facade's data button handler instead of just
            // hiding.
            AccountSdkUIFacade.GetAccountSdkUIFacade().ClickDataBtn();
        }
        public override void HideView(params object[] objects) {
            base.HideView(objects);
            NewEmailInputField.text = string.Empty;
            ConfirmNewEmailInputField.text = string.Empty;
        }

        async void ClickChangeEmailBtn() {
            if (NewEmailInputField.text != ConfirmNewEmailInputField.text) {
                PasswordDiffGa.gameObject.SetActive(true);
                ConfirmPasswordDiffGa.gameObject.SetActive(true);
                // Timing.CallDelayed hides both markers again after 2 s, while the tip text is
                // shown with 4 passed to ShowMsg.
                Timing.CallDelayed(2f, () => {
                    PasswordDiffGa.gameObject.SetActive(false);
                    ConfirmPasswordDiffGa.gameObject.SetActive(false);
                });
                var tipMsg = Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization("cloudsave/check_double_email", "两次输入邮箱不一致，请检查邮箱。");
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent, tipMsg, 4);
                return;
            }
            var result = await AccountSdkController.EmailChangeAccount(NewEmailInputField.text, ConfirmNewEmailInputField.text);
            if (result.Item1) {
                HideView();
            }
            Debug.Log($"ClickChangeEmailBtn {result}");
        }
        private void OnDestroy() {
            
        }
    }
}
