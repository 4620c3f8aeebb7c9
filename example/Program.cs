// The shortest program that does the game's part: it starts the SDK against the service that
// BRARONIA_SERVICE_URL names and signs in with the account and password from its arguments.
using System;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using CoreKit.Config;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example <e-mail or phone> <password>");
                return 2;
            }

            var core = new BraroNiaServiceCore();
            var config = new GameConfig { Id = "example" };
            config.Distro.GrantTypes.Add(new PasswordAuthGrantType { AllowLogin = PasswordAuthAccountType.Mixed });
            var sdk = AccountSdk.Bootstrap(new AccountSdkConfig { Core = core, Config = config });

            var (ok, message) = AccountSdkController.EmailOrPhoneLogin(args[0], args[1]).GetAwaiter().GetResult();
            Console.WriteLine($"login: {ok} {message}");
            var user = sdk.GetUserInfo();
            Console.WriteLine($"user: id {user.Id}, e-mail {user.Email}, phone {user.Phone}, status {sdk.StateManager.State.Status}");
            return ok ? 0 : 1;
        }
    }
}
