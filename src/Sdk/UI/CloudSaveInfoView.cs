/*
 * Shows the account and cloud-save information panel: its layout is chosen once in InitView,
 * depending on whether only OAuth login is allowed. The detail text comes from network
 * localization and is rebuilt whenever Localization raises OnLocalizeEvent; OnDestroy removes that
 * handler. In the OAuth-only layout a button row opens an external web page.
 */
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts;

namespace BraroNia.Services.Accounts.Sdk.UI {
    public class CloudSaveInfoView : BaseUIView {
        /// <summary>
        /// Static, so the address is shared by all instances of this view and read only when the
        /// button is clicked.
        /// </summary>
        public static string CloudSaveWebUrl = "http://www.gamestudio.example/zh/soul-knight/cloud-save";
        public Button ExitBtn;
        public Button CloudSaveInfoBtn;
        public Text DetailText;

        public ScrollRect scrollRect;
        public override void InitView() {
            ExitBtn = base.transform.Find("Title/ExitBtn").GetComponent<Button>();
            CloudSaveInfoBtn = base.transform.Find("Content/Btns/CloudSaveInfoBtn").GetComponent<Button>();
            scrollRect = base.transform.Find("Content/Scroll View").GetComponent<ScrollRect>();
            DetailText = scrollRect.transform.Find("Viewport/Content/Text").GetComponent<Text>();
            ExitBtn.onClick.AddListener(ClickExitBtn);
            CloudSaveInfoBtn.onClick.AddListener(ClickCloudSaveInfoBtn);
            
            var rect =  scrollRect.GetComponent<RectTransform>();
            // The layout is fixed at init and not checked again on show. In the OAuth-only case
            // the button row is shown and the scroll view's bottom inset grows from 30 to 138.85
            // (30 + 108.85) to leave room for the row.
            if (AccountStateManager.Instance.OnlyLoginByOAuth()) {
                CloudSaveInfoBtn.transform.parent.gameObject.SetActive(true);
                rect.offsetMin = new Vector2(30, 30 + 108.85f);
            }
            else {
                CloudSaveInfoBtn.transform.parent.gameObject.SetActive(false);
                rect.offsetMin = new Vector2(30, 30);
            }

            RefreshDetailText();
            // Subscribing after the first refresh keeps the text current on language changes;
            // OnDestroy must remove this handler.
            Singleton<Localization>.Instance.OnLocalizeEvent += RefreshDetailText;
            // 汉化
            CloudSaveUiUtil.AddLocalize(transform.Find("Title/Text").GetComponent<Text>(), "cloudsave/account&cloudsave");
            CloudSaveUiUtil.AddLocalize(CloudSaveInfoBtn.transform.Find("Text").GetComponent<Text>(), "cloudsave/more_cloudsave_info");

            base.InitView();
        }

        private void RefreshDetailText() {
            // Both branches use the same key in the OAuth-only case; only the second argument to
            // GetNetLocalization differs by current language.
            if (AccountStateManager.Instance.OnlyLoginByOAuth()) {
                if (Singleton<Localization>.Instance.CurrentLanguage == ClientLanguage.Chinese.ToString() ||
                   Singleton<Localization>.Instance.CurrentLanguage == ClientLanguage.ChineseTraditional.ToString()) {
                    DetailText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/braronia_channel_account_info", "");
                }
                else {
                    DetailText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/braronia_channel_account_info", ClientLanguage.Chinese.ToString());
                }
            }
            else {
                DetailText.text = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/braronia_account_info", "");

            }
        }
        public override void ShowView(params object[] objects) {
            // A normalized position of 1 is the top of the scroll content, so every show starts at
            // the beginning of the text.
            scrollRect.verticalNormalizedPosition = 1;
            base.ShowView(objects);
        }
        public void OnDestroy() {
            Singleton<Localization>.Instance.OnLocalizeEvent -= RefreshDetailText;
        }
        void ClickExitBtn() {
            HideView();
        }

        void ClickCloudSaveInfoBtn() {
            Application.OpenURL(CloudSaveWebUrl);
        }
    }
}
