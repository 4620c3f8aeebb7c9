/*
 * Gives the sign-in service's methods and the signed-in account's methods the same one-line shape:
 * a private Call joins the stored base URL, the service name and the method name, and
 * GeneratedClientHttp.PostAsync sends the args as JSON and reads the reply type back. Both clients
 * keep only the URL and the HttpClient they are handed, so headers, timeouts and the client's
 * lifetime stay with the caller.
 */
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Generated;

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// The sign-in calls: POST {baseUrl}/UserAuth/{Method}. A refusal throws
    /// ApiException&lt;ErrorResponse&gt;.
    /// </summary>
    public partial class UserAuthClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Stores both values unchecked; a null baseUrl is treated by Join as empty, giving
        /// "/UserAuth/Login".
        /// </summary>
        public UserAuthClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// The lambda builds the typed refusal only after PostAsync has read an ErrorResponse from
        /// a 400 body; every other failure arrives as the plain ApiException.
        /// </summary>
        private Task<T> Call<T>(string method, object args) =>
            GeneratedClientHttp.PostAsync<T, ErrorResponse>(_httpClient, GeneratedClientHttp.Join(_baseUrl, "UserAuth", method), args,
                (message, status, body, error) => new ApiException<ErrorResponse>(message, status, body, error, null));

        /// <summary>
        /// The only call in this client answering with a LoginReply; the others answer with
        /// OkReply.
        /// </summary>
        public Task<LoginReply> LoginAsync(LoginArgs args) => Call<LoginReply>("Login", args);

        public Task<OkReply> RegisterByEmailAsync(RegisterByEmailArgs args) => Call<OkReply>("RegisterByEmail", args);

        public Task<OkReply> RegisterByPhoneAsync(RegisterByPhoneArgs args) => Call<OkReply>("RegisterByPhone", args);

        public Task<OkReply> SendVerificationCodeAsync(SendVerificationCodeArgs args) => Call<OkReply>("SendVerificationCode", args);

        public Task<OkReply> ValidateVerificationCodeAsync(VerifyCodeArgs args) => Call<OkReply>("ValidateVerificationCode", args);

        public Task<OkReply> ResetPasswordByEmailAsync(ResetPasswordByEmailArgs args) => Call<OkReply>("ResetPasswordByEmail", args);

        public Task<OkReply> ResetPasswordByPhoneAsync(ResetPasswordByPhoneArgs args) => Call<OkReply>("ResetPasswordByPhone", args);
    }

    /// <summary>
    /// The signed-in account's calls: POST {baseUrl}/UserProfile/{Method}, with the bearer token
    /// the HttpClient carries. A refusal throws ApiException&lt;ErrorResponse&gt;.
    /// </summary>
    public partial class UserProfileClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Built the same way as UserAuthClient; only the "UserProfile" segment in Call differs.
        /// </summary>
        public UserProfileClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        private Task<T> Call<T>(string method, object args) =>
            GeneratedClientHttp.PostAsync<T, ErrorResponse>(_httpClient, GeneratedClientHttp.Join(_baseUrl, "UserProfile", method), args,
                (message, status, body, error) => new ApiException<ErrorResponse>(message, status, body, error, null));

        /// <summary>
        /// Answers with the same LoginReply shape a login returns.
        /// </summary>
        public Task<LoginReply> GetUserProfileAsync(GetUserProfileWhereInput args) => Call<LoginReply>("GetUserProfile", args);

        public Task<LoginReply> UpdatePasswordAuthInfoAsync(EditUserProfileArgs args) => Call<LoginReply>("UpdatePasswordAuthInfo", args);

        public Task<GooglePlayProfile> BindingWithGooglePlayAsync(GooglePlayLoginArgs args) => Call<GooglePlayProfile>("BindingWithGooglePlay", args);

        public Task<AppleProfile> BindingWithAppleIdAsync(AppleLogin args) => Call<AppleProfile>("BindingWithAppleId", args);

        /// <summary>
        /// Unlike the two binding calls above, the inspect calls answer with an InspectResult, not
        /// a profile.
        /// </summary>
        public Task<InspectResult> InspectWithGooglePlayAsync(GooglePlayLoginArgs args) => Call<InspectResult>("InspectWithGooglePlay", args);

        public Task<InspectResult> InspectWithAppleIdAsync(AppleLogin args) => Call<InspectResult>("InspectWithAppleId", args);
    }
}
