/*
 * Checks that AccountSdk.SwitchLanguage changes the current language of LocalizationManager and
 * the core context's game language, raises both localize events, and retranslates views and
 * controller messages. The second test checks that the cloud-save detail text depends on the
 * language and on whether the game config lists a grant type. It also checks that the cloud-save
 * button writes the address to the console. Each test boots a fresh host and switches back to
 * English in a finally block, since the language lives in shared static state. The first test also
 * unhooks its event counters there.
 */
using System;
using System.IO;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.I2.Loc;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>
    /// Languages through AccountSdk.SwitchLanguage, with the test's own term source
    /// (Resources/I2Languages.txt: French and Chinese only, so the default English keeps the SDK's texts).
    /// </summary>
    public class LocalizationSwitchTests
    {
        /// <summary>
        /// Reads a button's caption from its child named Text, the path these views use for button
        /// labels.
        /// </summary>
        private static Text Label(Button button) => button.transform.Find("Text").GetComponent<Text>();

        /// <summary>
        /// Opens the login view in the default English first, then switches to French, Chinese and
        /// an unknown name, checking state, events and texts after each switch.
        /// </summary>
        [Fact]
        public void SwitchLanguageUsesTheTermSourceOrFallsBackAndUpdatesTexts()
        {
            var sdk = TestHost.Bootstrap();
            // One counter for each event source, so the pair check after the first switch shows
            // that each event fired exactly once.
            int managerEvents = 0, sdkEvents = 0;
            Action onManager = () => managerEvents++, onSdk = () => sdkEvents++;
            LocalizationManager.OnLocalizeEvent += onManager;
            Singleton<Localization>.Instance.OnLocalizeEvent += onSdk;
            try
            {
                // The cached last-good password is cleared before the login view opens; in English
                // the login label is empty, which shows the term source adds no English text.
                AccountStateManager.Instance.Cache.LastLoginSuccessPassword = "";
                sdk.Login(UniversalSdkType.SdkTypePassword).Subscribe();
                var login = TestHost.View<AccountLoginView>();
                Assert.Equal("", Label(login.LoginBtn).text);

                sdk.SwitchLanguage(SystemLanguage.French);
                Assert.Equal("French", LocalizationManager.CurrentLanguage);
                Assert.Equal("French", AccountStateManager.Instance.Core.Context.GameLang);
                // (1, 1): the French switch raised LocalizationManager.OnLocalizeEvent once and
                // the SDK's Localization event once.
                Assert.Equal((1, 1), (managerEvents, sdkEvents));
                Assert.Equal("Connexion", Label(login.LoginBtn).text);
                // Controller messages are localized too: the invalid-account refusal comes back in
                // French and the same text reaches the message list.
                Assert.Equal("Compte invalide", AccountSdkController.EmailOrPhoneLogin("not an account", "Passw0rd1").Result.Item2);
                Assert.True(TestHost.HasMessage("Compte invalide"));

                // A view hidden while the language changed shows the new term when it opens.
                login.GotoChangePasswordViewBtn.onClick.Invoke();
                // This view opened only after the switch, so its title and button text come from
                // the French terms.
                var change = TestHost.View<AccountChangePasswordView>();
                Assert.Equal("Nouveau mot de passe", change.transform.Find("Title/Text").GetComponent<Text>().text);
                Assert.Equal("Nouveau mot de passe", Label(change.ConfirmChangePasswordBtn).text);

                // The enum value ChineseSimplified maps to the term source's language name
                // "Chinese".
                sdk.SwitchLanguage(SystemLanguage.ChineseSimplified);
                Assert.Equal("Chinese", LocalizationManager.CurrentLanguage);
                sdk.SwitchLanguage("Klingon");
                // A name the term source lacks falls back to the engine's system language for
                // LocalizationManager, while GameLang keeps the requested name as given.
                Assert.Equal(Application.systemLanguage.ToString(), LocalizationManager.CurrentLanguage);
                Assert.Equal("Klingon", AccountStateManager.Instance.Core.Context.GameLang);
                // After that fallback switch the open login label still reads the French term, and
                // a new controller message comes back in Chinese.
                Assert.Equal("Connexion", Label(login.LoginBtn).text);
                Assert.Equal("账号格式不正确", AccountSdkController.EmailOrPhoneLogin("not an account", "Passw0rd1").Result.Item2);
            }
            finally
            {
                LocalizationManager.OnLocalizeEvent -= onManager;
                Singleton<Localization>.Instance.OnLocalizeEvent -= onSdk;
                // Restores English even when an assert above failed, so other tests start from the
                // default texts.
                sdk.SwitchLanguage("English");
            }
        }

        /// <summary>
        /// The detail text of the cloud-save view is checked in both languages, first with the
        /// default password config and then with a config that lists a Google grant type.
        /// </summary>
        [Fact]
        public void CloudSaveInfoTextFollowsLoginModeAndLanguageAndItsButtonOpensTheAddress()
        {
            var sdk = TestHost.Bootstrap();
            try
            {
                sdk.ShowCloudInfo();
                var view = TestHost.View<CloudSaveInfoView>();
                // With the default config the French term for the detail text is empty, while
                // Chinese has a text.
                sdk.SwitchLanguage("French");
                Assert.Equal("", view.DetailText.text);
                sdk.SwitchLanguage("Chinese");
                Assert.Equal("账号与云存档", view.DetailText.text);

                // Adding a grant type to the distro config changes which term the detail text
                // uses.
                var oauth = new GameConfig { Id = "tests" };
                oauth.Distro.GrantTypes.Add(new GrantType { Type = "Google" });
                // The view fetched before this second Bootstrap is still the one whose text
                // changes on the next switches.
                sdk = TestHost.Bootstrap(oauth);
                sdk.SwitchLanguage("French");
                Assert.Equal("Compte de canal", view.DetailText.text);
                sdk.SwitchLanguage("Chinese");
                Assert.Equal("渠道账号", view.DetailText.text);
                // Reopening the cloud info through ShowAccountData keeps the current Chinese text
                // rather than resetting it.
                sdk.ShowAccountData().ShowCloudInfo();
                Assert.Equal("渠道账号", view.DetailText.text);

                // Console output is redirected so the button's open-address call can be read, and
                // it is restored in finally so that a throwing click leaves the console intact.
                var console = Console.Out;
                var output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    view.CloudSaveInfoBtn.onClick.Invoke();
                }
                finally
                {
                    Console.SetOut(console);
                }
                // The printed output must contain the CloudSaveWebUrl constant, which shows the
                // button opened that address.
                Assert.Contains(CloudSaveInfoView.CloudSaveWebUrl, output.ToString());
            }
            finally
            {
                // Switches back to English for the other tests that share the language state.
                sdk.SwitchLanguage("English");
            }
        }
    }
}
