/*
 * Builds the two generated service clients, user auth and user profile, on the shared SDK HTTP
 * client held by the service core. Both are pointed at that client's base address.
 */
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;

namespace BraroNia.Services.Accounts.Sdk
{
    public class APIsClient
    {
        private BraroNiaServiceCore Core;

        public UserAuthClient UserAuth;

        public UserProfileClient UserProfile;

        public BraroNiaSdkHttpClient Client
        {
            get => Core.Client;
        }
        public APIsClient(BraroNiaServiceCore core)
        {
            Core = core;
            System.Net.Http.HttpClient httpClient = this.Client.Client.AsHttpClient();
            UserAuth = new(httpClient.BaseAddress.ToString(), this.Client.Client.AsHttpClient());
            UserProfile = new(httpClient.BaseAddress.ToString(), this.Client.Client.AsHttpClient());
        }
    }
}
