/*
 * Implements the password-based account flows: login, logout, registration by phone or e-mail,
 * sending and checking SMS codes, binding a phone, resetting a password and changing the login
 * account. BaseLogin awaits the client call inside try/catch. The other network methods turn the
 * client task into a UniRx observable and usually move to the main thread. They map success to a
 * (true, localized text) tuple and failures to (false, localized text), and most put a typed
 * ApiException<ErrorResponse> handler ahead of a catch-all. All session, cache and event state
 * lives in the AccountStateManager singleton, which every method reads or writes. BaseRegister
 * picks the phone or e-mail registration method by the matched account type, and the phone-binding
 * and account-change success dialogs call Logout from their confirm button.
 */
using System;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Utils;
using UniRx;
using UnityEngine;
using System.Threading.Tasks;
using CoreKit.Config;
using Newtonsoft.Json;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;


namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Keeps no per-call state of its own apart from the two dialog-parent properties. Every method
    /// goes through AccountStateManager.Instance, so separate instances of this class share one
    /// session, one credential cache and one event hub.
    /// </summary>
    public class PasswordAuthService
    {
        /// <summary>
        /// Compile-time constants, all set to true. Being const, their values are inlined into any
        /// code that reads them, so changing one takes effect only after that code is rebuilt.
        /// </summary>
        private const bool CheckSaveMacAfterPureLogin = true;
        private const bool FetchNetGameDataAfterCheckSaveMac = true;
        private const bool EmailPhoneAccount_AutoUnbindMacAfterCheckSaveMac = true;
        /// <summary>
        /// Dialog parents passed straight to CommonUiUtil.ShowDialogWindow without a null check.
        /// ShowLoadingCloudSaveParent hosts most dialogs in this class. This property hosts only
        /// the e-mail registration dialog; the login bind-phone prompt uses AccountSdkController's
        /// member of the same name instead.
        /// </summary>
        public object ShowLoadingTransformParent { get; set; }
        public object ShowLoadingCloudSaveParent { get; set; }
        /// <summary>
        /// Registers FrequentCheckUtil settings for five AccountSdkController tags. The register,
        /// login, forget-password and verify-SMS tags all receive one identical set of arguments,
        /// and the send-SMS tag receives a separate set.
        /// </summary>
        public PasswordAuthService()
        {
            FrequentCheckUtil.FreshFreezeTime(AccountSdkController.REGISTETAG, 5f, 0.1f, 5000, 2, 6);
            FrequentCheckUtil.FreshFreezeTime(AccountSdkController.LOGINTAG, 5f, 0.1f, 5000, 2, 6);
            FrequentCheckUtil.FreshFreezeTime(AccountSdkController.CLICKFORGETPASSWORDTAG, 5f, 0.1f, 5000, 2, 6);
            FrequentCheckUtil.FreshFreezeTime(AccountSdkController.SENDSMSCODETAG, 60f, 0f, 60000, 1, 6);
            FrequentCheckUtil.FreshFreezeTime(AccountSdkController.VERIFYSMSCODETAG, 5f, 0.1f, 5000, 2, 6);
        }
        /// <summary>
        /// Logs in with an account string whose type is inferred by AccountStateManager and returns
        /// (success, message). With activeCall false, the method only updates state and returns the
        /// tuple. With activeCall true, it also raises Events.OnLoginResultAction and may open the
        /// bind-phone prompt before reporting success.
        /// </summary>
        internal async Task<(bool, string)> BaseLogin(string account, string password,
            Action<Exception> exp = null, bool activeCall = false)
        {
            var result = (false, string.Empty);

            // The gate rejects a login only when both checks fail, so a type that AcceptLoginType
            // refuses still passes when OnlyLoginByOAuth returns true. A rejection returns before
            // the activeCall block, so no login event is raised for it.
            var accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
            if (!AccountStateManager.Instance.AcceptLoginType(accountType) &&
                !AccountStateManager.Instance.OnlyLoginByOAuth())
            {
                return (false,
                    Singleton<Localization>.Instance.GetNetLocalization(
                        "cloudsave/config_not_support_loginType",
                        "暂时不支持此账号类型进行登录"));
            }

            // These are filled only from an ApiException<ErrorResponse>. For any other exception,
            // errCode stays 0 and errMsg stays empty, and the failure event later carries exactly
            // those values.
            var errCode = 0;
            var errMsg = string.Empty;
            Exception exception = null;

            try
            {
                var reply = await AccountStateManager.Instance.Client.UserAuth.LoginAsync(
                    new LoginArgs()
                    {
                        LoginType = accountType,
                        Account = account,
                        Password = password
                    }
                );

                // LastLoginAccount is written before Login(accountType, reply) runs. The cache
                // gets the account and password only after Login returns. If Login throws, the
                // catch-all reports an unknown error while View.LastLoginAccount keeps the new
                // account.
                AccountStateManager.Instance.State.View.LastLoginAccount = account;
                AccountStateManager.Instance.Login(accountType, reply);
                AccountStateManager.Instance.Cache.LastLoginSuccessAccount = account;
                AccountStateManager.Instance.Cache.LastLoginSuccessPassword = password;
                result = (true,
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/login_success", "登录成功"));
            }
            catch (global::BraroNia.Services.UserAuthService.ApiException<BraroNia.Services.UserAuthService.ErrorResponse> e)
            {
                errCode = e.Result.Error;
                errMsg = e.Result.Msg;
                exception = e;
                // The server's integer code is cast to LoginErrorKind. Any code not listed below
                // falls to default and gets the unknown-error text.
                switch ((LoginErrorKind)e.Result.Error)
                {
                    case LoginErrorKind.Unauthenticated:
                        result = (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/password_err",
                            "账号或密码错误"));
                        // A rejected password clears the remembered account and password so stale
                        // credentials are not reused. Each one is written only when it is
                        // non-empty, so an already empty cache is left as it is.
                        if (!string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessAccount))
                            AccountStateManager.Instance.Cache.LastLoginSuccessAccount = "";

                        if (!string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessPassword))
                            AccountStateManager.Instance.Cache.LastLoginSuccessPassword = "";

                        break;
                    case LoginErrorKind.UserNotExists:
                        // Apart from returning the message, this case shows a one-button warning
                        // dialog with the same text. It then hands the account string to the
                        // register view through CloudSaveUiUtil.OnSetRegisteViewAccountAction.
                        CommonUiUtil.ShowDialogWindow<object>(this.ShowLoadingCloudSaveParent,
                            Singleton<Localization>.Instance.GetNetLocalization("cloudsave/I_mul_tip6",
                                "警告"),
                            Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_fount_account",
                                "该账号未注册，请注册后重新登录"),
                            null, null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                        result = (false,
                            Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_fount_account",
                                "该账号未注册，请注册后重新登录"));
                        CloudSaveUiUtil.OnSetRegisteViewAccountAction(account);

                        break;
                    case LoginErrorKind.PlayerHasBeenBanned:
                        result = (false, Singleton<Localization>.Instance.GetErrorCodeLocalization(
                            LegacyErrCode.Account_forbidden, ""));
                        break;
                    case LoginErrorKind.LoginAttemptThrottled:
                        result = (false, Singleton<Localization>.Instance.GetErrorCodeLocalization(
                            LegacyErrCode.Operate_too_often, ""));
                        break;
                    case LoginErrorKind.NetworkUnavailable:
                        result = (false, Singleton<Localization>.Instance.GetErrorCodeLocalization(
                            LegacyErrCode.Net_err_try_again, ""));
                        break;

                    default:
                        result = (false, Singleton<Localization>.Instance.GetErrorCodeLocalization(
                            LegacyErrCode.Unknow_error, ""));
                        break;
                }
            }
            catch (Exception e)
            {
                // Failures that are not ApiException<ErrorResponse>, including anything thrown by
                // Login or the cache writes after a successful reply, all map to the generic
                // unknown-error text.
                exception = e;
                result = (false, Singleton<Localization>.Instance.GetErrorCodeLocalization(
                    LegacyErrCode.Unknow_error, ""));
            }

            Singleton<LogHelper>.Instance.Log($"login result {result}");
            // Only active calls talk to Events. Passive calls return whatever tuple the try/catch
            // produced, unchanged.
            if (activeCall)
            {
                if (!result.Item1)
                {
                    // The failure event carries accountType, the server code and message (or 0 and
                    // empty), and the caught exception, which is null for no path that reaches
                    // here through a catch.
                    AccountStateManager.Instance.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                    {
                        Error = new AccountFailResult(accountType, false, errCode, errMsg, 0, string.Empty),
                        Exception = exception
                    }));
                    // Failure text gets a prefix. For a wrong password, the caller receives the
                    // login_error text, a colon and a space, then the password_err text, each
                    // localized from its key.
                    var tip = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/login_error", "登录失败");
                    result = (false, $"{tip}: {result.Item2}");
                    return result;
                }

                // An e-mail login whose distro profile requires a phone, for a user with no phone
                // on record, defers the success event to a two-button dialog. One button opens the
                // bind-phone view and raises success from the completion callback given to it. The
                // other button raises success directly.
                if (AccountStateManager.Instance.State.Session.LoginBy == UniversalSdkType.Email &&
                    AccountStateManager.Instance.Config.Distro.Profiles.Phone.Required &&
                    string.IsNullOrEmpty(AccountStateManager.Instance.State.User.Phone))
                {
                    Action openBindPhoneView = () =>
                    {
                        CloudSaveUiUtil.OnOpenBindPhoneViewAction(() =>
                        {
                            AccountStateManager.Instance.Events.OnLoginResultAction(
                                Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(
                                    new AccountSuccessResult(accountType, false)));
                        });
                    };
                    Action reportLoginSuccess = () =>
                    {
                        AccountStateManager.Instance.Events.OnLoginResultAction(
                            Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(
                                new AccountSuccessResult(accountType, false)));
                    };
                    // This dialog is parented to AccountSdkController.ShowLoadingTransformParent,
                    // not to this instance's property of the same name.
                    CommonUiUtil.ShowDialogWindow<object>(AccountSdkController.ShowLoadingTransformParent,
                        Singleton<Localization>.Instance.GetNetLocalization("cloudsave/I_mul_tip6", "警告"),
                        Singleton<Localization>.Instance.GetNetLocalization("cloudsave/guide_bind",
                            "请在30天内绑定实际使用的手机号，若超期未绑定导致账号无法登录，请玩家自行负责"),
                        openBindPhoneView, reportLoginSuccess, CommonUiUtil.DialogOption.Both);
                }
                else
                {
                    AccountStateManager.Instance.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(
                        new AccountSuccessResult(accountType, false)));
                }

                // The tuple returned here is the success text even while the bind-phone dialog is
                // still open. The caller therefore gets the same result whether the event has
                // already fired or is still waiting on the user.
                result = (true,
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/login_success", "登录成功"));
            }

            return result;
        }

        /// <summary>
        /// Delegates to AccountStateManager.Logout and always builds a success tuple. An exception
        /// from that call is not caught here and reaches the caller.
        /// </summary>
        public (bool, string) Logout()
        {
            Singleton<LogHelper>.Instance.Log("LogOut start");
            AccountStateManager.Instance.Logout();
            var tuple = (true,
                Singleton<Localization>.Instance.GetNetLocalization("cloudsave/logout_success",
                    "退出登录成功"));
            Singleton<LogHelper>.Instance.Log($"Logout end {tuple}");
            return tuple;
        }
        /// <summary>
        /// Sets Status to Registing before sending the request. On success, the sign-up event fires
        /// with an Email result and Status becomes UnLogin, not RegisteSuccess as in the phone
        /// path. The dialog then shows the verification-mail message formatted with the address.
        /// </summary>
        internal async Task<(bool, string)> RegisterByEmail(string email, string password, Action<Exception> exp)
        {
            (bool, string) result;
            AccountStateManager.Instance.State.Status = LoginStatus.Registing;
            // Do runs before Select, so the event and status change happen before the dialog is
            // built. Awaiting GetAwaiter yields the last value the chain emits: the tuple from
            // Select, or the one returned by a Catch handler.
            return await AccountStateManager.Instance.Client.UserAuth.RegisterByEmailAsync(
                new RegisterByEmailArgs()
                {
                    Email = email,
                    Password = password
                }).ToObservable().ObserveOnMainThread()
                .Do(_ =>
                {
                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(
                        new AccountSuccessResult(UniversalSdkType.Email))
                    );
                    AccountStateManager.Instance.State.Status = LoginStatus.UnLogin;
                }).Select(_ =>
                {
                    var title = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/msg", "通知");

                    result = (true,
                        string.Format(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/confirm_email_registe",
                            "验证邮件已发送到邮箱：{0}，请在1h内点击邮件中的链接完成注册"), email));

                    // The dialog's only button opens the mailbox home page that EmailUtil derives
                    // from the address.
                    Action openWeb = () => { CommonUiUtil.OpenUlr(EmailUtil.GetEmailMainUrl(email)); };
                    CommonUiUtil.ShowDialogWindow<object>(ShowLoadingTransformParent, title, result.Item2,
                        openWeb, null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                    return result;
                }).Catch((ApiException<ErrorResponse> ex) => {
                    Debug.LogError(ex);
                    string tip =
                        BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                            BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                    // The code is cast to RegisterErrorCode. Unlisted codes get the
                    // registration-failed text joined with a colon to the unknown-error text.
                    switch ((RegisterErrorCode)ex.Result.Error)
                    {
                        case RegisterErrorCode.UserAlreadyExists:
                            tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/email_registed", "该账号已经被注册了");
                            break;
                        case RegisterErrorCode.UnExpectError:
                            tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/server_error",
                                    "无法连接到服务器，请稍后重试");
                            break;
                        default:
                            tip =
                                BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                    "cloudsave/reg_fail", "注册失败") + ":" +
                                BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                    BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                            break;
                    }

                    // Each handled API failure still raises the sign-up event with the server's
                    // code and message. The chain then completes with (false, tip), so the await
                    // returns a tuple instead of throwing.
                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                        new Failure<AccountFailResult>()
                        {
                            Error = new AccountFailResult(UniversalSdkType.Email, false, ex.Result.Error, ex.Result.Msg),
                            Exception = ex
                        })
                    );

                    return Observable.Return((false, tip));
                }).Catch((Exception ex) =>
                {
                    Debug.LogError(ex);
                    var tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                  "cloudsave/reg_fail", "注册失败") + ":" +
                              BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                  BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");

                    // Non-API failures report code 0 and an empty message in the failure event,
                    // together with the caught exception.
                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                        new Failure<AccountFailResult>()
                        {
                            Error = new AccountFailResult(UniversalSdkType.Email, false, 0, string.Empty),
                            Exception = ex
                        })
                    );

                    return Observable.Return((false, tip));
                }).GetAwaiter();
              
        }


        /// <summary>
        /// Registers with phone, SMS code and password in one request. This chain has no
        /// ObserveOnMainThread, so the Do and Select callbacks run wherever the converted task
        /// delivers its result. The other chains in this class hop to the main thread first.
        /// </summary>
        internal async Task<(bool, string)> RegisterByPhone(string phone, string code, string password, Action<Exception> exp)
        {
            AccountStateManager.Instance.State.Status = LoginStatus.Registing;
            return await AccountStateManager.Instance.Client.UserAuth.RegisterByPhoneAsync(
                new RegisterByPhoneArgs()
                {
                    Phone = phone,
                    Password = password,
                    Verification_code = code,
                }
            ).ToObservable().Do(_ =>
                {
                    Singleton<LogHelper>.Instance.Log($"Regeiste result true");
                    
                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Ok(
                        new AccountSuccessResult(UniversalSdkType.Phone, true))
                    );
                    
                    // Phone sign-up ends with Status at RegisteSuccess, and its success event
                    // passes true as the second AccountSuccessResult argument. The e-mail path
                    // passes only the type.
                    AccountStateManager.Instance.State.Status = LoginStatus.RegisteSuccess;
                }).Select(_ =>
                    (true, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/reg_success", "注册成功"))
                ).Catch((ApiException<ErrorResponse> ex) => {
                    Debug.LogError(ex);
                    string tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                     BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                    switch ((RegisterErrorCode)ex.Result.Error)
                    {
                        // InvalidArgument maps to the SMS retry key, which is passed here with an
                        // empty default text.
                        case RegisterErrorCode.InvalidArgument:
                            tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/verify_sms_fail_retry",
                                    "");
                            break;
                        case RegisterErrorCode.UserAlreadyExists:
                            tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/email_registed", "该账号已经被注册了");
                            break;
                        case RegisterErrorCode.UnExpectError:
                            tip = BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/server_error",
                                    "无法连接到服务器，请稍后重试");
                            break;
                        default:
                            tip =
                                BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                    "cloudsave/reg_fail", "注册失败") + ":" +
                                BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                    BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                            break;
                    }

                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                        new Failure<AccountFailResult>()
                        {
                            Error = new AccountFailResult(UniversalSdkType.Phone, false, ex.Result.Error,
                                ex.Result.Msg),
                            Exception = ex
                        })
                    );

                    return Observable.Return((false, tip));
                }).Catch((Exception ex) =>
                {
                    Debug.LogError(ex);
                    var tip = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/reg_fail", "注册失败") + ":" +
                              Singleton<Localization>.Instance.GetErrorCodeLocalization(
                                  LegacyErrCode.Unknow_error, "");

                    // The catch-all builds AccountFailResult from the type alone, with no server
                    // code or message.
                    AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(
                        new Failure<AccountFailResult>()
                        {
                            Error = new AccountFailResult(UniversalSdkType.Phone),
                            Exception = ex
                        })
                    );

                    return Observable.Return((false, tip));
                }).GetAwaiter();
        }

        /// <summary>
        /// Applies the same type gate as BaseLogin, then dispatches on the matched type. The code
        /// argument reaches only the phone path. Types other than Phone and Email return (false,
        /// empty string) without any request.
        /// </summary>
        internal async Task<(bool, string)> BaseRegister(string account, string code, string password,
            Action<Exception> exp)
        {
            Singleton<LogHelper>.Instance.Log("Regeiste  " + account);

            var accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
            if (!AccountStateManager.Instance.AcceptLoginType(accountType) &&
                !AccountStateManager.Instance.OnlyLoginByOAuth())
            {
                return (false,
                    Singleton<Localization>.Instance.GetNetLocalization(
                        "cloudsave/config_not_support_registeType",
                        "当前配置不支持此账号类型进行注册"));
            }

            switch (accountType)
            {
                case UniversalSdkType.Phone:
                    return await RegisterByPhone(account, code, password, exp);
                case UniversalSdkType.Email:
                    return await RegisterByEmail(account, password, exp);
                default:
                    return (false, string.Empty);
            }
        }

        /// <summary>
        /// Requests a phone verification code for the given number. There is only one Catch, so
        /// every failure, API or not, returns the generic unknown-error text.
        /// </summary>
        public async Task<(bool, string)> SendSmsCode(string phoneNumber, Action<Exception> exp)
        {
            Singleton<LogHelper>.Instance.Log("SendSMSCode start");

            (bool, string) result;
            return await AccountStateManager.Instance.Client.UserAuth.SendVerificationCodeAsync(
                new SendVerificationCodeArgs()
                {
                    Type = VerificationKind.Phone,
                    Account = phoneNumber
                }).ToObservable().ObserveOnMainThread().Do(_ =>
                {
                    Singleton<LogHelper>.Instance.Log("SendSMSCode end true");
                }).Select(_ =>
                {
                    result = (true,
                        Singleton<Localization>.Instance.GetNetLocalization("cloudsave/send_sms_succes", "验证码已发送"));
                    return result;
                }).Catch((Exception ex) =>
                {
                    Debug.LogError(ex);
                    result = (false,
                        Singleton<Localization>.Instance.GetErrorCodeLocalization(LegacyErrCode.Unknow_error,
                            ""));
                    return Observable.Return(result);
                }).GetAwaiter();
        }

        /// <summary>
        /// Requires a logged-in session and otherwise returns the not-logged-in text without
        /// sending a request. The bind is sent through UpdatePasswordAuthInfoAsync with only Phone
        /// set on the arguments.
        /// </summary>
        public async Task<(bool, string)> EmailAccountBindPhone(string phone, Action<Exception> exp)
        {
            Singleton<LogHelper>.Instance.Log("EmailAccountBindPhone");
            string tip;
            if (!AccountStateManager.Instance.HasLoggedIn)
            {
                return (false,
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_login",
                        "您尚未登录，请先登录"));
            }

            return await AccountStateManager.Instance.Client.UserProfile.UpdatePasswordAuthInfoAsync(
                new EditUserProfileArgs()
                {
                    Phone = phone
                }
            ).ToObservable().ObserveOnMainThread().Select(a =>
            {
                Singleton<LogHelper>.Instance.Log("EmailAccountBindPhone result true");
                tip = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/bind_phone_success",
                    "手机号绑定成功");
                // Confirming the success dialog logs the user out. The (true, tip) tuple is
                // returned right after ShowDialogWindow is called, without waiting for
                // confirmation.
                Action cb = () => { Logout(); };
                var title = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/msg", "通知");
                CommonUiUtil.ShowDialogWindow<object>(ShowLoadingCloudSaveParent, title, tip, cb, null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                return (true, tip);
            }).Catch((ApiException<ErrorResponse> ex) =>
            {
                tip =
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(LegacyErrCode.Unknow_error, "");
                Singleton<LogHelper>.Instance.Log("EmailAccountBindPhone result false");
                // AccountRebinded and DuplicatePhoneNumber get specific texts. Other codes get the
                // bind-failed text joined with a colon to the unknown-error text.
                switch ((UpdatePasswordAuthInfoErrorKind)ex.Result.Error)
                {
                    case UpdatePasswordAuthInfoErrorKind.AccountRebinded:
                        tip = Singleton<Localization>.Instance
                            .GetNetLocalization("cloudsave/account_rebinded", "该账户已经修改过，不能再修改");
                        break;
                    case UpdatePasswordAuthInfoErrorKind.DuplicatePhoneNumber:
                        tip = Singleton<Localization>.Instance
                            .GetNetLocalization("cloudsave/phone_already_in_use", "该手机号被占用，请更换手机号");
                        break;
                    default:
                        tip =
                            Singleton<Localization>.Instance.GetNetLocalization("cloudsave/bind_phone_fail",
                                "绑定手机号失败") + ":" +
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                        break;
                }

                return Observable.Return((false, tip));
            }).Catch((Exception ex) =>
            {
                Debug.LogError(ex);
                tip =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/bind_phone_fail",
                        "绑定手机号失败") + ":" +
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(
                        LegacyErrCode.Unknow_error, "");
                return Observable.Return((false, tip));
            }).GetAwaiter();
        }

        /// <summary>
        /// Asks the server to reset the password of an e-mail account and needs no login. On
        /// success, tip holds only the dialog title, and the returned text is the mail-sent message
        /// in tip2. The dialog button opens the mailbox home page for that address.
        /// </summary>
        internal async Task<(bool, string)> ResetPasswordByEmail(string account, string newPassword, Action<Exception> exp)
        {
            string tip;
            return await AccountStateManager.Instance.Client.UserAuth.ResetPasswordByEmailAsync(
                new ResetPasswordByEmailArgs()
                {
                    Email = account,
                    Password = newPassword,
                }
            ).ToObservable().ObserveOnMainThread().Select(a =>
            {
                tip =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/msg",
                        "通知");
                var tip2 = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_sent",
                    "已发送邮件到绑定的邮箱，请在邮箱中确认修改操作");
                Action openWeb = () => { CommonUiUtil.OpenUlr(EmailUtil.GetEmailMainUrl(account)); };
                CommonUiUtil.ShowDialogWindow<object>(this.ShowLoadingCloudSaveParent, tip, tip2,
                    openWeb, null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                return (true, tip2);
            }).Catch((ApiException<ErrorResponse> ex) => {
                Debug.LogError(ex);
                string error;
                // UserNotExists and InvalidArgument get specific texts. Every other code gets the
                // reset-failed text plus the unknown-error text.
                switch ((ResetPasswordErrCode)ex.Result.Error)
                {
                    case ResetPasswordErrCode.UserNotExists:
                        error =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                "cloudsave/account_not_registe_try_after_registe", "该账号未注册，请注册后重试");
                        break;
                    case ResetPasswordErrCode.InvalidArgument:
                        error =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                "cloudsave/email_sent_fail_unreachable", "重置密码失败：系统邮件无法送达到该邮箱，请联系客服人员");
                        break;
                    default:
                        error =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/change_password_fail", "重置密码失败") + ":" +
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetErrorCodeLocalization(
                                    BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                        break;
                }

                return Observable.Return((false, error));
            }).Catch((Exception ex) =>
            {
                Debug.LogError(ex);
                var tip =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_password_fail",
                        "重置密码失败") + ":" +
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(
                        LegacyErrCode.Unknow_error, "");
                return Observable.Return((false, tip));
            }).GetAwaiter();
        }

        /// <summary>
        /// Resets a phone account's password with the number, new password and SMS code in one
        /// request. The success dialog has no button action, so nothing follows its confirmation.
        /// </summary>
        internal async Task<(bool, string)> ResetPasswordByPhone(string account, string newPassword, string smsCode, Action<Exception> exp)
        {
            Singleton<LogHelper>.Instance.Log("BaseChangePassword");
            string tip;
            return await AccountStateManager.Instance.Client.UserAuth.ResetPasswordByPhoneAsync(
                new ResetPasswordByPhoneArgs()
                {
                    Phone = account,
                    Password = newPassword,
                    Code = smsCode
                }
            ).ToObservable().ObserveOnMainThread().Select(a => {
                Singleton<LogHelper>.Instance.Log($"BaseChangePassword result true");
                tip = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/msg", "通知");
                var tip2 = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_password_success",
                    "密码修改成功");
                CommonUiUtil.ShowDialogWindow<object>( this.ShowLoadingCloudSaveParent, tip, tip2, null, null,
                    CommonUiUtil.DialogOption.OnlyAgreeBtn);
                return (true, tip2);
            }).Catch((ApiException<ErrorResponse> ex) => {
                Singleton<LogHelper>.Instance.Log("BaseChangePassword result false");
                Debug.LogError(ex);
                // Unauthenticated is shown as a wrong-code failure. InvalidArgument gets a
                // separate phone-reset failure text, and unlisted codes get the generic
                // reset-failed text.
                switch ((ResetPasswordErrCode)ex.Result.Error)
                {
                    case ResetPasswordErrCode.UserNotExists:
                        tip =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                "cloudsave/account_not_registe_try_after_registe", "该账号未注册，请注册后重试");
                        break;
                    case ResetPasswordErrCode.InvalidArgument:
                        tip =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                "cloudsave/phone_account_change_password_fail", "手机重置密码失败");
                        break;
                    
                    case ResetPasswordErrCode.Unauthenticated:
                        tip =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetNetLocalization(
                                "cloudsave/change_password_fail_smsCode_invalid", "重置密码失败：验证码错误");
                        break;
                    default:
                        tip =
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetNetLocalization("cloudsave/change_password_fail", "重置密码失败") + ":" +
                            BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance
                                .GetErrorCodeLocalization(
                                    BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                        break;
                }

                return Observable.Return((false, tip));
            }).Catch((Exception ex) => {
                Debug.LogError(ex);
                var tip =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_password_fail",
                        "重置密码失败") + ":" +
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(
                        LegacyErrCode.Unknow_error, "");
                return Observable.Return((false, tip));
            }).GetAwaiter();
        }

        /// <summary>
        /// Replaces the logged-in account's phone or e-mail with newAccount, typed by
        /// MatchAccountTypeByAccount. A phone change finishes in one step, and its dialog logs out
        /// on confirm. An e-mail change only sends a confirmation mail; the success dialog comes
        /// later from the focus check, once the profile shows the new address validated.
        /// </summary>
        internal async Task<(bool, string)> BaseChangeAccount(string newAccount, Action<Exception> exp)
        {
            (bool, string) result = (false, string.Empty);

            Singleton<LogHelper>.Instance.Log("BaseChangeAccount");
            if (!AccountStateManager.Instance.HasLoggedIn)
            {
                return (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_login", "您尚未登录，请先登录"));
            }

            var args = new EditUserProfileArgs();
            var accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(newAccount);
            // For any other matched type, neither field is set and the request is sent with an
            // empty EditUserProfileArgs.
            switch (accountType)
            {
                case UniversalSdkType.Phone:
                    args.Phone = newAccount;
                    break;
                case UniversalSdkType.Email:
                    args.Email = newAccount;
                    break;
            }

            return await AccountStateManager.Instance.Client.UserProfile.UpdatePasswordAuthInfoAsync(args)
                .ToObservable().ObserveOnMainThread().Select(reply =>
                {
                    Action confirmAction = () =>
                    {
                        Logout();
                    };

                    var title = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/msg", "通知");
                    var content = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_account_success", "账户修改成功");
                    // For e-mail, the content and confirm action are both replaced before the
                    // dialog at the end of this lambda is shown. The tuple returned therefore
                    // carries the mail-sent text, not the change-success text.
                    if (accountType == UniversalSdkType.Email)
                    {
                        content = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_sent",
                            "已发送邮件到绑定的邮箱，请在邮箱中确认修改操作");
                        result = (true, content);
                        confirmAction = () =>
                        {
                            CommonUiUtil.OpenUlr(EmailUtil.GetEmailMainUrl(newAccount));
                            // This runs when the app regains focus after the browser opens. It
                            // rebuilds State.User from a fresh profile and shows the success
                            // dialog only if that user's e-mail is the new one and validated.
                            CommonUiUtil.AddFocusCheckAction(async () =>
                            {
                                // The profile query passes every grant-type key from the config,
                                // and the reply's User and Player parts are combined by User.From.
                                var profile = await AccountStateManager.Instance.Client.UserProfile.GetUserProfileAsync(
                                    new GetUserProfileWhereInput { GrantTypes = AccountStateManager.Instance.Config.GetAllGrantTypeKey() });
                                AccountStateManager.Instance.State.User =
                                    BraroNia.Services.Accounts.Sdk.User.From(profile.User, profile.Player);

                                if (AccountStateManager.Instance.State.User.IsEmailValidated
                                    && string.Equals(AccountStateManager.Instance.State.User.Email, newAccount, StringComparison.OrdinalIgnoreCase))
                                {
                                    content = Singleton<Localization>.Instance.GetNetLocalization(
                                        "cloudsave/change_account_success", "账户修改成功");
                                    // Reassigning the captured confirmAction creates a new
                                    // delegate for this second dialog only. The first dialog
                                    // already holds the earlier delegate, so its button keeps
                                    // opening the mailbox.
                                    confirmAction = () =>
                                    {
                                        Logout();
                                        CloudSaveUiUtil.OnAddAccountViewAction(newAccount);
                                    };
                                    CommonUiUtil.ShowDialogWindow<object>(this.ShowLoadingCloudSaveParent, title,
                                        content, confirmAction,
                                        null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                                }
                            });
                        };
                    }
                    
                    CommonUiUtil.ShowDialogWindow<object>(this.ShowLoadingCloudSaveParent, title, content, confirmAction,
                        null, CommonUiUtil.DialogOption.OnlyAgreeBtn);
                    return (true, content);
                }).Catch((ApiException<ErrorResponse> ex) =>
                {
                    string tip;
                    // Compared with the bind-phone handler, this one also maps DuplicateEmail,
                    // since either field may have been sent. Unlisted codes get the change-failed
                    // text plus the unknown-error text.
                    switch ((UpdatePasswordAuthInfoErrorKind)ex.Result.Error)
                    {
                        case UpdatePasswordAuthInfoErrorKind.AccountRebinded:
                            tip = Singleton<Localization>.Instance.GetNetLocalization(
                                "cloudsave/account_rebinded", "该账户已经修改过，不能再修改");
                            break;
                        case UpdatePasswordAuthInfoErrorKind.DuplicateEmail:
                            tip = Singleton<Localization>.Instance.GetNetLocalization(
                                "cloudsave/email_already_in_use", "该邮箱被占用，请更换邮箱");
                            break;
                        case UpdatePasswordAuthInfoErrorKind.DuplicatePhoneNumber:
                            tip = Singleton<Localization>.Instance.GetNetLocalization(
                                "cloudsave/phone_already_in_use", "该手机号被占用，请更换手机号");
                            break;
                        default:
                            tip =
                                Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_account_fail",
                                    "修改账户失败") + ":" +
                                BraroNia.Services.Accounts.Utils.Singleton<BraroNia.Services.Accounts.Localize.Localization>.Instance.GetErrorCodeLocalization(
                                    BraroNia.Services.Accounts.Sdk.LegacyErrCode.Unknow_error, "");
                            break;
                    }

                    return Observable.Return((false, tip));
                }).Catch((Exception ex) => {
                Debug.LogError(ex);
                var tip =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_account_fail",
                        "修改账户失败") + ":" +
                    Singleton<Localization>.Instance.GetErrorCodeLocalization(
                        LegacyErrCode.Unknow_error, "");
                return Observable.Return((false, tip));
            }).GetAwaiter();
        }

        /// <summary>
        /// Validates an SMS code for the phone number. The only Catch maps every failure to the
        /// wrong-code retry text, so network or server errors read the same as a mistyped code.
        /// </summary>
        public async Task<(bool, string)> VerifySmsCode(string phone, string code, Action<Exception> exp)
        {
            Singleton<LogHelper>.Instance.Log("VerifySmsCode " + phone);
            return await AccountStateManager.Instance.Client.UserAuth.ValidateVerificationCodeAsync(new VerifyCodeArgs()
            {
                Account = phone,
                Code = code
            }).ToObservable().ObserveOnMainThread().Select(_ => 
                (true, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/verify_sms_success","验证成功"))
            ).Catch((Exception ex) => {
                Debug.LogError(ex);
                var tip1 =
                    Singleton<Localization>.Instance.GetNetLocalization("cloudsave/verify_sms_fail_retry",
                        "验证码错误，请重新获取验证码");
                return Observable.Return((false, tip1));
            }).GetAwaiter();
        }
    }
}
