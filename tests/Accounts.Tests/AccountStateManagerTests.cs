/*
 * Checks how the account state manager reads a game's configuration: which account types may log
 * in or register, whether only OAuth is left, which panels its view picks, and how typed account
 * text is classified. Each test bootstraps first and then reads AccountStateManager.Instance, so
 * its assertions see the state built from the newest configuration.
 */
using BraroNia.Services.Accounts.Sdk;
using CoreKit.Config;
using Xunit;

namespace Accounts.Tests
{
    public class AccountStateManagerTests
    {
        [Fact]
        public void ConfigDecidesAcceptedTypesAndPanels()
        {
            // With this configuration the manager is expected to allow Email and Google for login
            // and only Phone for registration, so Phone login and Email registration are refused.
            TestHost.Bootstrap(TestHost.PasswordConfig(PasswordAuthAccountType.Email, PasswordAuthAccountType.Phone, "Google"));
            var manager = AccountStateManager.Instance;

            Assert.True(manager.AcceptLoginType(UniversalSdkType.Email));
            Assert.False(manager.AcceptLoginType(UniversalSdkType.Phone));
            Assert.True(manager.AcceptLoginType(UniversalSdkType.Google));
            Assert.False(manager.AcceptLoginType(UniversalSdkType.Apple));
            Assert.True(manager.AcceptRegisterType(UniversalSdkType.Phone));
            Assert.False(manager.AcceptRegisterType(UniversalSdkType.Email));
            Assert.False(manager.OnlyLoginByOAuth());
            Assert.Equal(LoginPlaneType.EmailOnly, manager.State.View.LoginPlaneType);
            Assert.Equal(RegisterPlaneType.Phone, manager.State.View.RegisterPlaneType);

            // Matching looks only at the text: an address maps to Email, a digit string to Phone,
            // and anything else, the empty string included, to Unknown.
            Assert.Equal(UniversalSdkType.Email, manager.MatchAccountTypeByAccount("a.b@example.com"));
            Assert.Equal(UniversalSdkType.Phone, manager.MatchAccountTypeByAccount("13800138000"));
            Assert.Equal(UniversalSdkType.Unknown, manager.MatchAccountTypeByAccount("not an account"));
            Assert.Equal(UniversalSdkType.Unknown, manager.MatchAccountTypeByAccount(""));
        }

        [Fact]
        public void MixedLoginShowsTheAccountPanelAndNoPasswordGrantRefusesBoth()
        {
            TestHost.Bootstrap(TestHost.PasswordConfig());
            Assert.Equal(LoginPlaneType.PhoneOrEmail, AccountStateManager.Instance.State.View.LoginPlaneType);
            Assert.True(AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Phone));

            var config = new GameConfig { Id = "tests" };
            config.Distro.GrantTypes.Add(new GrantType { Type = "Google" });
            // Bootstrapping again replaces the earlier state; with only a Google grant and no
            // password type, OAuth is the sole way in.
            TestHost.Bootstrap(config);
            Assert.True(AccountStateManager.Instance.OnlyLoginByOAuth());
            Assert.False(AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Email));
            Assert.False(AccountStateManager.Instance.AcceptRegisterType(UniversalSdkType.Phone));
        }
    }
}
