/*
 * Holds the client-side account state. User and Session are built from service replies through
 * their From factories, and SdkState groups them with a login status, a unique id and the
 * login-panel settings in SdkLoginView. [Preserve] marks the listed types and fields so that
 * Unity's code stripping keeps them. SdkState starts with new empty User, Session and View
 * objects, so those fields are not null until a caller replaces them.
 */
using System;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.UserAuthService;
using Newtonsoft.Json;
using UnityEngine.Scripting;
using Player = BraroNia.Services.UserAuthService.Player;

namespace BraroNia.Services.Accounts.Sdk
{
    [Preserve]
    public class User
    {
        [Preserve] public long Id;
        [Preserve] public string AccountName;
        [Preserve] public string Email;
        [Preserve] public string Phone;
        [Preserve] public bool IsEmailValidated;
        [Preserve] public GooglePlayProfile GooglePlay;
        [Preserve] public AppleProfile Apple;
        [Preserve] public AppleGameCenterProfile AppleGameCenter;
        [Preserve] public NativeUserInfo NativeUserInfo;
        [Preserve] public LegacyGateway LegacyGateway;
        [Preserve] public long PlayerId;
        [Preserve] public bool BetaAccess;
        [Preserve] public bool Banned;

        /// <summary>
        /// Copies the profile fields and the player's id and beta flag. LegacyGateway and
        /// NativeUserInfo stay null, and Banned stays false, because none of the three factories
        /// sets it.
        /// </summary>
        public static User From(UserProfile userProfile, Player player)
        {
            UnityEngine.Debug.Log("[nativeUserInfo] call StateManager.Login from login reply, nativeUserInfo is null");
            return new User
            {
                Id = userProfile.Id,
                AccountName = userProfile.AccountName,
                Email = userProfile.Email,
                Phone = userProfile.Phone,
                IsEmailValidated = userProfile.IsEmailValidated,
                PlayerId = player.Id,
                BetaAccess = player.BetaAccess,
                
                GooglePlay = userProfile.GooglePlay,
                AppleGameCenter = userProfile.AppleGameCenter,
                Apple = userProfile.Apple
            };
        }

        /// <summary>
        /// Same as the two-argument overload plus the legacy gateway; NativeUserInfo is still left
        /// null.
        /// </summary>
        public static User From(UserProfile userProfile, Player player, LegacyGateway legacyGateway)
        {
            UnityEngine.Debug.Log("[nativeUserInfo] call StateManager.Login from login reply, nativeUserInfo is null");

            return new User
            {
                Id = userProfile.Id,
                AccountName = userProfile.AccountName,
                Email = userProfile.Email,
                Phone = userProfile.Phone,
                IsEmailValidated = userProfile.IsEmailValidated,
                LegacyGateway = legacyGateway,
                PlayerId = player.Id,
                BetaAccess = player.BetaAccess,

                GooglePlay = userProfile.GooglePlay,
                AppleGameCenter = userProfile.AppleGameCenter,
                Apple = userProfile.Apple
            };
        }

        /// <summary>
        /// Takes everything from a single login reply, including NativeUser, which may be null, as
        /// the log line reports. A reply whose User or Player is null throws a
        /// NullReferenceException at the first field read.
        /// </summary>
        public static User From(LoginReply loginReply)
        {
            UserProfile userProfile = loginReply.User;
            LegacyGateway gateway = loginReply.LegacyGateway;
            Player player = loginReply.Player;
            UnityEngine.Debug.Log(
                $"[nativeUserInfo] call StateManager.Login from login reply, nativeUserInfo is null: {loginReply.NativeUser == null}");
            return new User
            {
                Id = userProfile.Id,
                AccountName = userProfile.AccountName,
                Email = userProfile.Email,
                Phone = userProfile.Phone,
                IsEmailValidated = userProfile.IsEmailValidated,
                LegacyGateway = gateway,
                PlayerId = player.Id,
                BetaAccess = player.BetaAccess,
                NativeUserInfo = loginReply.NativeUser,
                
                GooglePlay = userProfile.GooglePlay,
                AppleGameCenter = userProfile.AppleGameCenter,
                Apple = userProfile.Apple
            };
        }
    }

    [Preserve]
    public class Session
    {
        [Preserve] public string Token;
        [Preserve] public DateTime Expire;
        [Preserve] public CoreKit.Config.UniversalSdkType LoginBy;

        /// <summary>
        /// Expire arrives as Unix milliseconds, and FromUnixTimeMilliseconds(...).DateTime gives
        /// the UTC clock time with DateTimeKind.Unspecified; for example, 1500 becomes one and a
        /// half seconds after the epoch. LoginBy is not set here and keeps its default value.
        /// </summary>
        public static Session From(SessionInfoLite sessionInfo)
        {
            return new Session
            {
                Token = sessionInfo.Token,
                Expire = DateTimeOffset.FromUnixTimeMilliseconds(sessionInfo.Expire).DateTime
            };
        }
    }

    public class SdkState
    {
        public string UniqueId;
        public LoginStatus Status;
        /// <summary>
        /// User, Session and View are created up front, so code reading State.User or State.View
        /// gets an empty object rather than null until a login replaces them.
        /// </summary>
        public User User = new User();
        public Session Session = new Session();
        public SdkLoginView View = new SdkLoginView();
    }

    public class SdkLoginView
    {
        public LoginPlaneType LoginPlaneType;
        public RegisterPlaneType RegisterPlaneType;
        public string LastLoginAccount;
        /// <summary>
        /// Closable defaults to true; the other fields start at their default values.
        /// </summary>
        public bool Closable = true;
    }

    /// <summary>
    /// Pairs the SDK used for a login with an OpenId, and as a struct it is copied on each
    /// assignment.
    /// </summary>
    public struct GrantInfo
    {
        public CoreKit.Config.UniversalSdkType LoginBy { get; set; }
        public string OpenId { get; set; }
    }
}
