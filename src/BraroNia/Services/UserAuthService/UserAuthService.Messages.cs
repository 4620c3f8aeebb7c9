/*
 * Holds the sign-in and profile calls' bodies, written and read by Newtonsoft.Json under the
 * camelCase or snake_case key in each JsonProperty, so renaming a C# property leaves the wire
 * unchanged but editing the string breaks the exchange. UserAuthClient and UserProfileClient send
 * the Args types and read LoginReply, OkReply, InspectResult or a platform profile back. Strings
 * marked NullValueHandling.Ignore vanish from the JSON when null, which is how an unset field is
 * left out; ids, enums and booleans carry no such mark. Preserve keeps Unity's stripping from
 * removing members the JSON reader reaches only by reflection.
 */
using System.Collections.Generic;

namespace BraroNia.Services.UserAuthService
{
    using Newtonsoft = global::Newtonsoft.Json;

    /// <summary>
    /// Login: a password login names Account and Password; a platform login names Credential,
    /// the JSON the platform agent answered with (GooglePlayLoginArgs or AppleLogin).
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class LoginArgs
    {
        /// <summary>
        /// Carries no null mark, so a LoginArgs with LoginType left unset sends the enum's value 0.
        /// </summary>
        [Newtonsoft.JsonProperty("loginType")]
        [global::UnityEngine.Scripting.Preserve]
        public CoreKit.Config.UniversalSdkType LoginType { get; set; }

        /// <summary>
        /// Account and Password are omitted when null, so a platform login that sets only
        /// Credential sends neither key.
        /// </summary>
        [Newtonsoft.JsonProperty("account", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Account { get; set; }

        [Newtonsoft.JsonProperty("password", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Password { get; set; }

        /// <summary>
        /// A string holding JSON, not an object, so it is sent as an escaped string inside the
        /// body.
        /// </summary>
        [Newtonsoft.JsonProperty("credential", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Credential { get; set; }
    }

    /// <summary>
    /// A signed-in account: its profile, player, session, and the platform user when the login
    /// came from a platform. Also the reply of GetUserProfile and UpdatePasswordAuthInfo.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class LoginReply
    {
        /// <summary>
        /// User and Player carry no null mark, so they are written as null when unset, while the
        /// three fields below are left out.
        /// </summary>
        [Newtonsoft.JsonProperty("user")]
        [global::UnityEngine.Scripting.Preserve]
        public UserProfile User { get; set; }

        [Newtonsoft.JsonProperty("player")]
        [global::UnityEngine.Scripting.Preserve]
        public Player Player { get; set; }

        /// <summary>
        /// Null when the body has no session; callers needing the token must check for that.
        /// </summary>
        [Newtonsoft.JsonProperty("session", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public SessionInfoLite Session { get; set; }

        /// <summary>
        /// LegacyGateway has no fields, so any object here reads as an empty instance.
        /// </summary>
        [Newtonsoft.JsonProperty("legacyGateway", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public LegacyGateway LegacyGateway { get; set; }

        [Newtonsoft.JsonProperty("nativeUser", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public NativeUserInfo NativeUser { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class UserProfile
    {
        /// <summary>
        /// The account's id, a long; Player.Id below is a separate field.
        /// </summary>
        [Newtonsoft.JsonProperty("id")]
        [global::UnityEngine.Scripting.Preserve]
        public long Id { get; set; }

        [Newtonsoft.JsonProperty("accountName", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string AccountName { get; set; }

        [Newtonsoft.JsonProperty("email", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Email { get; set; }

        [Newtonsoft.JsonProperty("phone", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Phone { get; set; }

        /// <summary>
        /// A bool with no null mark, so it reads as false when the body leaves it out.
        /// </summary>
        [Newtonsoft.JsonProperty("isEmailValidated")]
        [global::UnityEngine.Scripting.Preserve]
        public bool IsEmailValidated { get; set; }

        [Newtonsoft.JsonProperty("googlePlay", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public GooglePlayProfile GooglePlay { get; set; }

        [Newtonsoft.JsonProperty("apple", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public AppleProfile Apple { get; set; }

        /// <summary>
        /// Unlike GooglePlay and Apple, this one has no null mark and is written as null when
        /// unset.
        /// </summary>
        [Newtonsoft.JsonProperty("appleGameCenter")]
        [global::UnityEngine.Scripting.Preserve]
        public AppleGameCenterProfile AppleGameCenter { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class Player
    {
        /// <summary>
        /// The player's id, read apart from UserProfile.Id.
        /// </summary>
        [Newtonsoft.JsonProperty("id")]
        [global::UnityEngine.Scripting.Preserve]
        public long Id { get; set; }

        /// <summary>
        /// Reads as false when absent from the body.
        /// </summary>
        [Newtonsoft.JsonProperty("betaAccess")]
        [global::UnityEngine.Scripting.Preserve]
        public bool BetaAccess { get; set; }
    }

    /// <summary>
    /// The old gateway's login data; this service sends none.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class LegacyGateway
    {
    }

    /// <summary>
    /// The platform user of a platform login, handed back to the platform agent.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class NativeUserInfo
    {
        /// <summary>
        /// Strings only, passed on as given; each is left out of the JSON when null.
        /// </summary>
        [Newtonsoft.JsonProperty("id", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Id { get; set; }

        [Newtonsoft.JsonProperty("name", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Name { get; set; }

        [Newtonsoft.JsonProperty("extra", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Extra { get; set; }
    }

    /// <summary>
    /// Expire is Unix time in milliseconds.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class SessionInfoLite
    {
        /// <summary>
        /// Held as a plain string; nothing in this type puts it onto an HttpClient.
        /// </summary>
        [Newtonsoft.JsonProperty("token")]
        [global::UnityEngine.Scripting.Preserve]
        public string Token { get; set; }

        /// <summary>
        /// To get the time left, subtract the current Unix milliseconds: an Expire 90000 above now
        /// means 90 seconds remain. DateTimeOffset.FromUnixTimeMilliseconds turns it into a point
        /// in time.
        /// </summary>
        [Newtonsoft.JsonProperty("expire")]
        [global::UnityEngine.Scripting.Preserve]
        public long Expire { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class GooglePlayProfile
    {
        /// <summary>
        /// Also the whole reply of BindingWithGooglePlay, so the same key names serve both.
        /// </summary>
        [Newtonsoft.JsonProperty("openId", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string OpenId { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class AppleProfile
    {
        /// <summary>
        /// Also the whole reply of BindingWithAppleId.
        /// </summary>
        [Newtonsoft.JsonProperty("sub", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Sub { get; set; }
    }

    /// <summary>
    /// The Google Play agent's credential JSON: {"playerId", "displayName", "idToken"}.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class GooglePlayLoginArgs
    {
        /// <summary>
        /// The keys match the agent's credential JSON, so the same class can read a Credential
        /// string and be sent to BindingWithGooglePlay or InspectWithGooglePlay.
        /// </summary>
        [Newtonsoft.JsonProperty("playerId", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string PlayerId { get; set; }

        [Newtonsoft.JsonProperty("displayName", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string DisplayName { get; set; }

        [Newtonsoft.JsonProperty("idToken", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string IdToken { get; set; }
    }

    /// <summary>
    /// The Apple agent's credential JSON: {"userId", "identityToken", "name"}.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class AppleLogin
    {
        /// <summary>
        /// As with GooglePlayLoginArgs, the keys match the agent's JSON and the class is sent to
        /// BindingWithAppleId and InspectWithAppleId.
        /// </summary>
        [Newtonsoft.JsonProperty("userId", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string UserId { get; set; }

        [Newtonsoft.JsonProperty("identityToken", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string IdentityToken { get; set; }

        [Newtonsoft.JsonProperty("name", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Name { get; set; }
    }

    /// <summary>
    /// GrantTypes names the configured grant types (e.g. "Password", "Google").
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class GetUserProfileWhereInput
    {
        /// <summary>
        /// Left out when null; an empty list is sent as [] instead, so null and empty reach the
        /// service differently.
        /// </summary>
        [Newtonsoft.JsonProperty("grantTypes", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public List<string> GrantTypes { get; set; }
    }

    /// <summary>
    /// Ok is true when an account holds the platform identity.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class InspectResult
    {
        /// <summary>
        /// Reads as false when the body lacks ok.
        /// </summary>
        [Newtonsoft.JsonProperty("ok")]
        [global::UnityEngine.Scripting.Preserve]
        public bool Ok { get; set; }
    }

    /// <summary>
    /// The reply of calls that answer nothing but success.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class OkReply
    {
        /// <summary>
        /// PostAsync returns this for any 2xx body without looking at Ok, so a caller wanting it
        /// true must check it.
        /// </summary>
        [Newtonsoft.JsonProperty("ok")]
        [global::UnityEngine.Scripting.Preserve]
        public bool Ok { get; set; }
    }

    /// <summary>
    /// Completes once the mailed link is followed.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class RegisterByEmailArgs
    {
        /// <summary>
        /// Both strings are left out when null; nothing here checks the e-mail's form or the
        /// password's length.
        /// </summary>
        [Newtonsoft.JsonProperty("email", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Email { get; set; }

        [Newtonsoft.JsonProperty("password", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Password { get; set; }
    }

    /// <summary>
    /// Verification_code is the code sent to Phone by SendVerificationCode.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class RegisterByPhoneArgs
    {
        [Newtonsoft.JsonProperty("phone", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Phone { get; set; }

        [Newtonsoft.JsonProperty("password", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Password { get; set; }

        /// <summary>
        /// Snake_case on the wire, unlike the camelCase keys elsewhere in this file.
        /// </summary>
        [Newtonsoft.JsonProperty("verification_code", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Verification_code { get; set; }
    }

    /// <summary>
    /// No member is 0, so a SendVerificationCodeArgs with Type left unset sends 0, a value naming
    /// neither kind.
    /// </summary>
    public enum VerificationKind : int
    {
        Phone = 1,
        Email = 2,
    }

    [global::UnityEngine.Scripting.Preserve]
    public class SendVerificationCodeArgs
    {
        /// <summary>
        /// Written even when unset, as it has no null mark; see VerificationKind for the 0 case.
        /// </summary>
        [Newtonsoft.JsonProperty("type")]
        [global::UnityEngine.Scripting.Preserve]
        public VerificationKind Type { get; set; }

        [Newtonsoft.JsonProperty("account", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Account { get; set; }
    }

    /// <summary>
    /// Checks a code without using it up.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class VerifyCodeArgs
    {
        /// <summary>
        /// Both are left out when null, so a missing code reaches the service as an absent key, not
        /// an empty one.
        /// </summary>
        [Newtonsoft.JsonProperty("account", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Account { get; set; }

        [Newtonsoft.JsonProperty("code", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Code { get; set; }
    }

    /// <summary>
    /// Takes effect when the mailed link is followed.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class ResetPasswordByEmailArgs
    {
        /// <summary>
        /// Mirrors RegisterByEmailArgs' keys; both are left out when null.
        /// </summary>
        [Newtonsoft.JsonProperty("email", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Email { get; set; }

        [Newtonsoft.JsonProperty("password", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Password { get; set; }
    }

    [global::UnityEngine.Scripting.Preserve]
    public class ResetPasswordByPhoneArgs
    {
        /// <summary>
        /// Phone and Code go out as given and are left out when null.
        /// </summary>
        [Newtonsoft.JsonProperty("phone", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Phone { get; set; }

        [Newtonsoft.JsonProperty("password", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Password { get; set; }

        /// <summary>
        /// Keyed "code" here but "verification_code" in RegisterByPhoneArgs, so the two phone types
        /// cannot share one key.
        /// </summary>
        [Newtonsoft.JsonProperty("code", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Code { get; set; }
    }

    /// <summary>
    /// Sets the signed-in account's phone or e-mail; a null field is left as it is.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class EditUserProfileArgs
    {
        /// <summary>
        /// A null field is dropped from the JSON entirely, which is what leaves it unchanged; an
        /// empty string is sent and is not the same as leaving it out.
        /// </summary>
        [Newtonsoft.JsonProperty("email", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Email { get; set; }

        [Newtonsoft.JsonProperty("phone", NullValueHandling = Newtonsoft.NullValueHandling.Ignore)]
        [global::UnityEngine.Scripting.Preserve]
        public string Phone { get; set; }
    }
}
