using System;
using System.Threading.Tasks;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using CoreKit.Config;
using UniRx;
using Xunit;

namespace Accounts.Tests
{
    /// <summary>Job 1: a cached session survives a restart, and Renew confirms it.</summary>
    public class PasswordSessionRestartTests
    {
        [Fact]
        public async Task RestartRestoresTheCachedSessionAndRenewConfirmsIt()
        {
            TestHost.Bootstrap();
            var account = TestHost.NewAccount();
            Assert.True((await AccountSdkController.EmailOrPhoneLogin(account, "Passw0rd1")).Item1);
            var token = AccountStateManager.Instance.State.Session.Token;

            // The game starts again on the same persistentDataPath.
            var core = new BraroNiaServiceCore();
            var sdk = AccountSdk.Bootstrap(new AccountSdkConfig { Core = core, Config = TestHost.PasswordConfig() });
            Assert.Equal(token, sdk.StateManager.State.Session.Token);
            Assert.Equal(token, core.Context.Token);
            Assert.Equal(LoginStatus.UnLogin, sdk.StateManager.State.Status);

            // Renew answers Ok; the password window would never answer without a player.
            var result = await sdk.Login(UniversalSdkType.SdkTypePassword, true).ToTask().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(result.IsOk());
            Assert.Equal(LoginStatus.LoggedIn, sdk.StateManager.State.Status);
            Assert.Equal(account, sdk.StateManager.State.User.Email);

            // A banned account's renewal fails and marks the user banned.
            TestHost.Server.Ban(account);
            try
            {
                Assert.False(await sdk.StateManager.Renew().ToTask().WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.True(sdk.StateManager.State.User.Banned);
            }
            finally
            {
                TestHost.Server.Ban(account, false);
            }
        }
    }
}
