using System;
using System.IO;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Utils;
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
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "accounts-tests-" + Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Server = new ServicesServer();
            Server.Outbox.Print = false;
            Server.Start();
            Environment.SetEnvironmentVariable("BRARONIA_SERVICE_URL", Server.BaseUrl + "/");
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

        public static AccountSdk Bootstrap(GameConfig config = null)
        {
            var sdk = AccountSdk.Bootstrap(new AccountSdkConfig
            {
                Core = new BraroNiaServiceCore(),
                Config = config ?? PasswordConfig(),
            });
            ResetThrottle();
            return sdk;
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
