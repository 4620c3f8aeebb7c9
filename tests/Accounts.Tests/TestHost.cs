using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using BraroNia.Stubs.Server;
using CoreKit.Config;
using Xunit;

// The SDK keeps its state in statics, as a game has one of it, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Accounts.Tests
{
    /// <summary>
    /// One services stand-in on a free loopback port for the whole run, a fresh
    /// persistentDataPath, and the game's start as the example does it.
    /// </summary>
    public static class TestHost
    {
        public static readonly ServicesServer Server;

        /// <summary>Every message the SDK has shown with CommonUiUtil.ShowMsg, oldest first.</summary>
        public static readonly List<string> Messages = new List<string>();

        private static AccountSdk defaultSdk;
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "accounts-tests-" + Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Server = new ServicesServer();
            Server.Outbox.Print = false;
            Server.Start();
            Environment.SetEnvironmentVariable("BRARONIA_SERVICE_URL", Server.BaseUrl + "/");
            CommonUiUtil.ShowMsgAction += (parent, msg, seconds) =>
            {
                lock (Messages) Messages.Add(msg);
            };
        }

        public static GameConfig PasswordConfig(PasswordAuthAccountType login = PasswordAuthAccountType.Mixed,
            PasswordAuthAccountType register = PasswordAuthAccountType.Mixed, params string[] otherGrantTypes)
        {
            var config = new GameConfig { Id = "tests" };
            config.Distro.GrantTypes.Add(new PasswordAuthGrantType
            {
                AllowLogin = login,
                AllowRegister = new PasswordAuthAllowRegister { AccountType = register },
            });
            foreach (var type in otherGrantTypes)
            {
                config.Distro.GrantTypes.Add(new GrantType { Type = type });
            }
            config.Distro.ShowPrivacyPolicy = PrivacyPolicyKind.NoShow;
            return config;
        }

        /// <summary>
        /// Starts the SDK as a game does. Each Bootstrap adds the SDK's static handlers once more,
        /// so the default config's SDK is started once and reused, signed out.
        /// </summary>
        public static AccountSdk Bootstrap(GameConfig config = null)
        {
            var sdk = config == null ? defaultSdk : null;
            if (sdk == null)
            {
                sdk = AccountSdk.Bootstrap(new AccountSdkConfig
                {
                    Core = new BraroNiaServiceCore(),
                    Config = config ?? PasswordConfig(),
                });
                if (config == null)
                {
                    defaultSdk = sdk;
                }
            }

            AccountStateManager.Instance = sdk.StateManager;
            sdk.StateManager.ExternalLogout();
            ResetThrottle();
            lock (Messages) Messages.Clear();
            return sdk;
        }

        /// <summary>An account made on the services stand-in, as a registration would leave it.</summary>
        public static string NewAccount(string password = "Passw0rd1", bool phone = false)
        {
            var account = phone ? NewPhone() : NewEmail();
            Server.CreateAccount(account, password);
            return account;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public static bool HasMessage(string text)
        {
            lock (Messages) return Messages.Exists(m => m.Contains(text));
        }

        /// <summary>The facade's view of that type, as the SDK made it.</summary>
        public static T View<T>() where T : BaseUIView =>
            AccountSdkUIFacade.GetAccountSdkUIFacade().GetComponentsInChildren<T>(true)[0];

        /// <summary>The newest open dialog under the SDK's canvas, or null.</summary>
        public static UIWindowDialog LatestDialog()
        {
            lock (UnityEngine.Object.SceneLock)
            {
                var canvas = AccountSdkUIFacade.GetCloudSaveCanvas();
                for (var i = canvas.childCount - 1; i >= 0; i--)
                {
                    var child = canvas.GetChild(i);
                    if (child.name == "window_dialog(Clone)")
                    {
                        return child.GetComponent<UIWindowDialog>();
                    }
                }
                return null;
            }
        }

        /// <summary>Forgets earlier tries, so each test starts with its own throttle window.</summary>
        public static void ResetThrottle()
        {
            foreach (var tag in new[] { "LoginTag", "RegisteTag", "ClickForgetPasswordTag", "SendSmsCodeTag", "VerifySMSCodeTag" })
            {
                FrequentCheckUtil.GetDateCache(tag).Clear();
            }
        }

        public static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";

        private static int phoneSerial = new Random().Next(1000000, 9000000);
        public static string NewPhone() => "138" + (phoneSerial++).ToString("D8");
    }
}
