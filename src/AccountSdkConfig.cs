/*
 * Carries a service core and a game configuration together as one value.
 */
using BraroNia.Services.Core;
using CoreKit.Config;


namespace BraroNia.Services.Accounts
{
    public struct AccountSdkConfig
    {
        public BraroNiaServiceCore Core { get; set; }
        public GameConfig Config { get; set; }
    }

}
