// Stands in for the sign-in service: accounts with passwords (e-mail or phone), SMS codes, mailed
// links, platform identities (Google Play, Apple, VKontakte), tokens and profiles. Routes /UserAuth/* and
// /UserProfile/*, and GET /Mail/Follow for the mailed links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using Newtonsoft.Json;

namespace BraroNia.Stubs.Server
{
    public enum Platform
    {
        GooglePlay,
        Apple,
        VKontakte,
    }

    /// <summary>
    /// An account as the server keeps it. The password is kept only as a salted PBKDF2 hash.
    /// </summary>
    public class ServerAccount
    {
        public long Id { get; internal set; }
        public long PlayerId { get; internal set; }
        public string Email { get; internal set; }
        public string Phone { get; internal set; }
        public string GooglePlayId { get; internal set; }
        public string AppleId { get; internal set; }
        public string VKontakteId { get; internal set; }
        public bool Banned { get; internal set; }
        internal byte[] Salt;
        internal byte[] Hash;
    }

    public partial class ServicesServer
    {
        private static readonly Regex EmailShape = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Regex PhoneShape = new Regex(@"^\+?[0-9]{5,15}$");

        private class SentCode
        {
            public string Code;
            public DateTimeOffset Expires;
            public bool Validated;
        }

        private class MailLink
        {
            public string Purpose;
            public string Email;
            public long AccountId;
            public byte[] Salt;
            public byte[] Hash;
            public DateTimeOffset Expires;
        }

        private class SessionRecord
        {
            public string Token;
            public long AccountId;
            public long ExpireMs;
            public NativeUserInfo NativeUser;
        }

        // accounts keyed by e-mail (lower case) and by phone
        private readonly Dictionary<string, ServerAccount> _accounts = new Dictionary<string, ServerAccount>();
        private readonly Dictionary<long, ServerAccount> _accountsById = new Dictionary<long, ServerAccount>();
        private readonly Dictionary<string, SentCode> _codes = new Dictionary<string, SentCode>();
        private readonly Dictionary<string, MailLink> _links = new Dictionary<string, MailLink>();
        private readonly Dictionary<string, SessionRecord> _sessions = new Dictionary<string, SessionRecord>();
        private long _nextAccountId = 100001;
        private long _nextPlayerId = 500001;

        // how long an issued token lasts, a sent code can be used, and a mailed link followed
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(24);
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(1);

        // ---- calls a test (or the command line) makes ----

        /// <summary>Creates a finished account for an e-mail or phone (an e-mail counts as confirmed).</summary>
        public ServerAccount CreateAccount(string account, string password)
        {
            lock (_gate)
            {
                var key = Key(account);
                if (key == null) throw new ArgumentException("neither an e-mail nor a phone: " + account);
                if (_accounts.ContainsKey(key)) throw new InvalidOperationException("account exists: " + account);
                var a = NewAccount();
                if (key.Contains("@")) a.Email = key;
                else a.Phone = key;
                SetPassword(a, password);
                Index(a);
                return a;
            }
        }

        /// <summary>The account holding that e-mail, phone or numeric id, or null.</summary>
        public ServerAccount FindAccount(string accountOrId)
        {
            lock (_gate) return Find(accountOrId);
        }

        /// <summary>Bans (or unbans) an account: its logins and profile calls are refused with 10004.</summary>
        public void Ban(string accountOrId, bool banned = true)
        {
            lock (_gate)
            {
                var a = Find(accountOrId) ?? throw new ArgumentException("no account " + accountOrId);
                a.Banned = banned;
            }
        }

        public void Ban(long accountId, bool banned = true) => Ban(accountId.ToString(), banned);

        public IReadOnlyList<ServerAccount> Accounts
        {
            get { lock (_gate) return _accountsById.Values.ToList(); }
        }

        // ---- /UserAuth ----

        private LoginReply Login(LoginArgs args)
        {
            var type = args.LoginType;
            if (type == UniversalSdkType.Google || type == UniversalSdkType.SdkTypeGpgsV2 || type == UniversalSdkType.VKontakte)
            {
                // the agents send VKontakte's user in Google Play's credential shape
                var gp = Credential<GooglePlayLoginArgs>(args.Credential);
                return PlatformLogin(type == UniversalSdkType.VKontakte ? Platform.VKontakte : Platform.GooglePlay, gp.PlayerId, gp.DisplayName);
            }

            if (type == UniversalSdkType.Apple)
            {
                var apple = Credential<AppleLogin>(args.Credential);
                return PlatformLogin(Platform.Apple, apple.UserId, apple.Name);
            }

            if (string.IsNullOrWhiteSpace(args.Account))
                throw new Refusal((int)LoginErrorKind.InvalidArgument, "no account given for login type " + type);
            var account = Find(args.Account);
            if (account == null)
                throw new Refusal((int)LoginErrorKind.UserNotExists, "no such account");
            if (!PasswordMatches(account, args.Password))
                throw new Refusal((int)LoginErrorKind.Unauthenticated, "wrong password");
            if (account.Banned)
                throw new Refusal((int)LoginErrorKind.PlayerHasBeenBanned, "account banned");
            return Reply(account, Issue(account, null));
        }

        private LoginReply PlatformLogin(Platform platform, string id, string name)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new Refusal((int)LoginErrorKind.InvalidArgument, "credential names no platform user");
            var account = HolderOf(platform, id);
            if (account == null)
            {
                account = NewAccount();
                if (platform == Platform.GooglePlay) account.GooglePlayId = id;
                else if (platform == Platform.Apple) account.AppleId = id;
                else account.VKontakteId = id;
                Index(account);
            }

            if (account.Banned)
                throw new Refusal((int)LoginErrorKind.PlayerHasBeenBanned, "account banned");
            var native = new NativeUserInfo
            {
                Id = id,
                Name = name,
                Extra = JsonConvert.SerializeObject(new { accountId = account.Id, platform = platform.ToString() }),
            };
            return Reply(account, Issue(account, native));
        }

        private OkReply RegisterByEmail(RegisterByEmailArgs args)
        {
            var email = Key(args.Email);
            if (email == null || !email.Contains("@"))
                throw new Refusal((int)RegisterErrorCode.InvalidArgument, "not an e-mail address");
            CheckPasswordShape(args.Password, (int)RegisterErrorCode.InvalidArgument);
            if (_accounts.ContainsKey(email))
                throw new Refusal((int)RegisterErrorCode.UserAlreadyExists, "e-mail already registered");
            var salt = NewSalt();
            MailTo(email, "register", new MailLink { Email = email, Salt = salt, Hash = HashOf(args.Password, salt) },
                "Follow this link within the hour to finish your registration");
            return new OkReply { Ok = true };
        }

        private OkReply RegisterByPhone(RegisterByPhoneArgs args)
        {
            var phone = Key(args.Phone);
            if (phone == null || phone.Contains("@"))
                throw new Refusal((int)RegisterErrorCode.InvalidArgument, "not a phone number");
            CheckPasswordShape(args.Password, (int)RegisterErrorCode.InvalidArgument);
            if (_accounts.ContainsKey(phone))
                throw new Refusal((int)RegisterErrorCode.UserAlreadyExists, "phone already registered");
            if (!CodeMatches(phone, args.Verification_code))
                throw new Refusal((int)RegisterErrorCode.InvalidArgument, "wrong or expired verification code");
            _codes.Remove(phone);
            var account = NewAccount();
            account.Phone = phone;
            SetPassword(account, args.Password);
            Index(account);
            return new OkReply { Ok = true };
        }

        private OkReply SendVerificationCode(SendVerificationCodeArgs args)
        {
            var to = Key(args.Account);
            var wantEmail = args.Type == VerificationKind.Email;
            if (to == null || to.Contains("@") != wantEmail)
                throw new Refusal((int)LoginErrorKind.InvalidArgument, "not a " + (wantEmail ? "e-mail address" : "phone number"));
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            _codes[to] = new SentCode { Code = code, Expires = DateTimeOffset.UtcNow + CodeLifetime };
            Outbox.Send(new OutboxMessage
            {
                To = to,
                Channel = wantEmail ? "mail" : "sms",
                Purpose = "verification",
                Code = code,
                Text = "Your verification code is " + code,
            });
            return new OkReply { Ok = true };
        }

        private OkReply ValidateVerificationCode(VerifyCodeArgs args)
        {
            var to = Key(args.Account);
            if (to == null || !CodeMatches(to, args.Code))
                throw new Refusal((int)ResetPasswordErrCode.Unauthenticated, "wrong or expired verification code");
            _codes[to].Validated = true;
            return new OkReply { Ok = true };
        }

        private OkReply ResetPasswordByEmail(ResetPasswordByEmailArgs args)
        {
            var email = Key(args.Email);
            if (email == null || !email.Contains("@"))
                throw new Refusal((int)ResetPasswordErrCode.InvalidArgument, "not an e-mail address");
            if (!_accounts.TryGetValue(email, out var account))
                throw new Refusal((int)ResetPasswordErrCode.UserNotExists, "no such account");
            CheckPasswordShape(args.Password, (int)ResetPasswordErrCode.InvalidArgument);
            var salt = NewSalt();
            MailTo(email, "reset-password",
                new MailLink { Email = email, AccountId = account.Id, Salt = salt, Hash = HashOf(args.Password, salt) },
                "Follow this link to set your new password");
            return new OkReply { Ok = true };
        }

        private OkReply ResetPasswordByPhone(ResetPasswordByPhoneArgs args)
        {
            var phone = Key(args.Phone);
            if (phone == null || phone.Contains("@"))
                throw new Refusal((int)ResetPasswordErrCode.InvalidArgument, "not a phone number");
            if (!_accounts.TryGetValue(phone, out var account))
                throw new Refusal((int)ResetPasswordErrCode.UserNotExists, "no such account");
            CheckPasswordShape(args.Password, (int)ResetPasswordErrCode.InvalidArgument);
            if (!CodeMatches(phone, args.Code))
                throw new Refusal((int)ResetPasswordErrCode.Unauthenticated, "wrong or expired verification code");
            _codes.Remove(phone);
            SetPassword(account, args.Password);
            return new OkReply { Ok = true };
        }

        private Page FollowMailLink(string token)
        {
            if (string.IsNullOrEmpty(token) || !_links.TryGetValue(token, out var link) || link.Expires < DateTimeOffset.UtcNow)
                return new Page { Status = 404, Text = "This link is unknown, used or expired." };
            _links.Remove(token);
            switch (link.Purpose)
            {
                case "register":
                    if (_accounts.ContainsKey(link.Email))
                        return new Page { Status = 409, Text = link.Email + " is already registered." };
                    var account = NewAccount();
                    account.Email = link.Email;
                    account.Salt = link.Salt;
                    account.Hash = link.Hash;
                    Index(account);
                    return new Page { Text = "Registration of " + link.Email + " is complete." };
                case "change-email":
                    if (_accounts.TryGetValue(link.Email, out var holder) && holder.Id != link.AccountId)
                        return new Page { Status = 409, Text = link.Email + " is held by another account." };
                    if (!_accountsById.TryGetValue(link.AccountId, out var changing))
                        return new Page { Status = 404, Text = "The account is gone." };
                    if (changing.Email != null) _accounts.Remove(changing.Email);
                    changing.Email = link.Email;
                    Index(changing);
                    return new Page { Text = "The account's e-mail is now " + link.Email + "." };
                case "reset-password":
                    if (!_accountsById.TryGetValue(link.AccountId, out var resetting))
                        return new Page { Status = 404, Text = "The account is gone." };
                    resetting.Salt = link.Salt;
                    resetting.Hash = link.Hash;
                    return new Page { Text = "The password of " + link.Email + " is changed." };
            }

            return new Page { Status = 404, Text = "Unknown link." };
        }

        // ---- /UserProfile (token needed) ----

        private LoginReply GetUserProfile(SessionRecord session, GetUserProfileWhereInput args)
        {
            var reply = Reply(_accountsById[session.AccountId], session);
            var grants = args.GrantTypes;
            if (grants != null && grants.Count > 0)
            {
                // platform profiles only for the grant types asked about
                bool Asked(params string[] names) => grants.Any(g => names.Any(n => string.Equals(g, n, StringComparison.OrdinalIgnoreCase)));
                if (!Asked("Google", "SdkTypeGpgs", "SdkTypeGpgsV2", "GooglePlay")) reply.User.GooglePlay = null;
                if (!Asked("Apple", "SdkTypeApple", "AppleId")) reply.User.Apple = null;
            }

            return reply;
        }

        private LoginReply UpdatePasswordAuthInfo(SessionRecord session, EditUserProfileArgs args)
        {
            var account = _accountsById[session.AccountId];
            if (string.IsNullOrWhiteSpace(args.Email) && string.IsNullOrWhiteSpace(args.Phone))
                throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.InvalidArgument, "neither e-mail nor phone given");
            string phone = null, email = null;
            if (!string.IsNullOrWhiteSpace(args.Phone))
            {
                phone = Key(args.Phone);
                if (phone == null || phone.Contains("@"))
                    throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.InvalidArgument, "not a phone number");
                if (_accounts.TryGetValue(phone, out var holder) && holder.Id != account.Id)
                    throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.DuplicatePhoneNumber, "phone held by another account");
                // the phone must have proved itself with a validated code
                if (phone != account.Phone && !(_codes.TryGetValue(phone, out var sent) && sent.Validated && sent.Expires > DateTimeOffset.UtcNow))
                    throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.Unauthenticated, "phone not verified by a code");
            }

            if (!string.IsNullOrWhiteSpace(args.Email))
            {
                email = Key(args.Email);
                if (email == null || !email.Contains("@"))
                    throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.InvalidArgument, "not an e-mail address");
                if (_accounts.TryGetValue(email, out var holder) && holder.Id != account.Id)
                    throw new Refusal((int)UpdatePasswordAuthInfoErrorKind.DuplicateEmail, "e-mail held by another account");
            }

            if (phone != null && phone != account.Phone)
            {
                _codes.Remove(phone);
                if (account.Phone != null) _accounts.Remove(account.Phone);
                account.Phone = phone;
                Index(account);
            }

            if (email != null && email != account.Email)
                MailTo(email, "change-email", new MailLink { Email = email, AccountId = account.Id },
                    "Follow this link to make this your account's e-mail");
            return Reply(account, session);
        }

        private GooglePlayProfile BindGooglePlay(SessionRecord session, GooglePlayLoginArgs args)
        {
            Bind(session, Platform.GooglePlay, args.PlayerId);
            return new GooglePlayProfile { OpenId = args.PlayerId };
        }

        private AppleProfile BindApple(SessionRecord session, AppleLogin args)
        {
            Bind(session, Platform.Apple, args.UserId);
            return new AppleProfile { Sub = args.UserId };
        }

        private void Bind(SessionRecord session, Platform platform, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new Refusal((int)BindingErrorKind.InvalidArgument, "credential names no platform user");
            var account = _accountsById[session.AccountId];
            var holder = HolderOf(platform, id);
            if (holder != null && holder.Id != account.Id)
                throw new Refusal((int)BindingErrorKind.AlreadyExists, platform + " identity held by another account");
            if (platform == Platform.GooglePlay) account.GooglePlayId = id;
            else account.AppleId = id;
        }

        private InspectResult Inspect(Platform platform, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new Refusal((int)InspectErrorKind.InvalidArgument, "credential names no platform user");
            return new InspectResult { Ok = HolderOf(platform, id) != null };
        }

        // ---- helpers ----

        /// <summary>The caller's session from its bearer token; refuses a missing, unknown or expired token, and a banned account.</summary>
        private SessionRecord Authed(Call c)
        {
            if (string.IsNullOrEmpty(c.Bearer) || !_sessions.TryGetValue(c.Bearer, out var session))
                throw new Refusal((int)LoginErrorKind.Unauthenticated, "no valid token");
            if (session.ExpireMs < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
            {
                _sessions.Remove(c.Bearer);
                throw new Refusal((int)LoginErrorKind.Unauthenticated, "token expired");
            }

            if (!_accountsById.TryGetValue(session.AccountId, out var account))
                throw new Refusal((int)LoginErrorKind.Unauthenticated, "account gone");
            if (account.Banned)
                throw new Refusal((int)LoginErrorKind.PlayerHasBeenBanned, "account banned");
            return session;
        }

        private SessionRecord Issue(ServerAccount account, NativeUserInfo native)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            var session = new SessionRecord
            {
                Token = token,
                AccountId = account.Id,
                ExpireMs = (DateTimeOffset.UtcNow + TokenLifetime).ToUnixTimeMilliseconds(),
                NativeUser = native,
            };
            _sessions[token] = session;
            return session;
        }

        private LoginReply Reply(ServerAccount a, SessionRecord session)
        {
            return new LoginReply
            {
                User = new UserProfile
                {
                    Id = a.Id,
                    AccountName = a.Email ?? a.Phone ?? ("user" + a.Id),
                    Email = a.Email,
                    Phone = a.Phone,
                    IsEmailValidated = a.Email != null,
                    GooglePlay = a.GooglePlayId == null ? null : new GooglePlayProfile { OpenId = a.GooglePlayId },
                    Apple = a.AppleId == null ? null : new AppleProfile { Sub = a.AppleId },
                },
                Player = new Player { Id = a.PlayerId, BetaAccess = false },
                Session = new SessionInfoLite { Token = session.Token, Expire = session.ExpireMs },
                NativeUser = session.NativeUser,
            };
        }

        private void MailTo(string email, string purpose, MailLink link, string text)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            link.Purpose = purpose;
            link.Expires = DateTimeOffset.UtcNow + LinkLifetime;
            _links[token] = link;
            var url = BaseUrl + "/Mail/Follow?token=" + token;
            Outbox.Send(new OutboxMessage { To = email, Channel = "mail", Purpose = purpose, Link = url, Text = text + ": " + url });
        }

        private bool CodeMatches(string to, string code)
        {
            return code != null && _codes.TryGetValue(to, out var sent) && sent.Expires > DateTimeOffset.UtcNow
                   && CryptographicOperations.FixedTimeEquals(System.Text.Encoding.ASCII.GetBytes(sent.Code), System.Text.Encoding.ASCII.GetBytes(code.Trim()));
        }

        private static T Credential<T>(string json) where T : class
        {
            try
            {
                return (string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<T>(json))
                       ?? throw new Refusal((int)LoginErrorKind.InvalidArgument, "no credential");
            }
            catch (JsonException e)
            {
                throw new Refusal((int)LoginErrorKind.InvalidArgument, "malformed credential: " + e.Message);
            }
        }

        private ServerAccount HolderOf(Platform platform, string id) =>
            _accountsById.Values.FirstOrDefault(a => (platform == Platform.GooglePlay ? a.GooglePlayId
                : platform == Platform.Apple ? a.AppleId : a.VKontakteId) == id);

        /// <summary>The key of an e-mail (lower case) or phone, or null when it is neither.</summary>
        private static string Key(string account)
        {
            var s = account?.Trim();
            if (string.IsNullOrEmpty(s)) return null;
            if (EmailShape.IsMatch(s)) return s.ToLowerInvariant();
            return PhoneShape.IsMatch(s) ? s : null;
        }

        private ServerAccount Find(string accountOrId)
        {
            if (long.TryParse(accountOrId, out var id) && _accountsById.TryGetValue(id, out var byId)) return byId;
            var key = Key(accountOrId);
            return key != null && _accounts.TryGetValue(key, out var a) ? a : null;
        }

        private ServerAccount NewAccount() => new ServerAccount { Id = _nextAccountId++, PlayerId = _nextPlayerId++ };

        private void Index(ServerAccount a)
        {
            _accountsById[a.Id] = a;
            if (a.Email != null) _accounts[a.Email] = a;
            if (a.Phone != null) _accounts[a.Phone] = a;
        }

        private static void CheckPasswordShape(string password, int code)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 64)
                throw new Refusal(code, "password must have 6 to 64 characters");
        }

        private static byte[] NewSalt() => RandomNumberGenerator.GetBytes(16);

        private static byte[] HashOf(string password, byte[] salt) =>
            Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, 10000, HashAlgorithmName.SHA256, 32);

        private static void SetPassword(ServerAccount a, string password)
        {
            a.Salt = NewSalt();
            a.Hash = HashOf(password, a.Salt);
        }

        private static bool PasswordMatches(ServerAccount a, string password) =>
            a.Hash != null && password != null && CryptographicOperations.FixedTimeEquals(a.Hash, HashOf(password, a.Salt));
    }
}
