/*
 * Runs the account operations: password login, login from cached credentials, logout, email or
 * phone registration, password reset, account change, phone binding, and sending and verifying SMS
 * codes. Most public methods first check the input with RegexUtil or the local checkers, then hand
 * the work to one shared PasswordAuthService and show the final message with CommonUiUtil.ShowMsg.
 * Login, register, password reset and the two SMS calls also ask FrequentCheckUtil, each under its
 * own tag, before calling the service. Service exceptions come back through an Action<Exception>
 * that fills a local tuple with expFunc's localized text, and a filled tuple replaces the
 * service's own result. Login and sign-up failures found locally are also raised through
 * AccountStateManager's events with a short reason code.
 */
using CoreKit.Agent;
using CoreKit.Config;
using System;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Localize;
using UnityEngine;
using LoginType = BraroNia.Services.UserAuthService.LoginType;

namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// 账户模块包括了第三方账户的登录和自家账户的登录
    /// </summary>
    public static partial class AccountSdkController
    {
        #region 外部需要调用的接口

        #region 登录

        /// <summary>
        /// Both parent properties read and write straight through to the shared _agent. The methods
        /// below pass them to CommonUiUtil as the host for loaders, dialogs and toasts. The
        /// transform parent hosts all toasts and most loaders. The cloud-save parent hosts the SMS
        /// dialog and the loaders for throttled password resets and SMS calls.
        /// </summary>
        public static object ShowLoadingTransformParent { get => _agent.ShowLoadingTransformParent; set => _agent.ShowLoadingTransformParent = value; }
        public static object ShowLoadingCloudSaveParent { get => _agent.ShowLoadingCloudSaveParent; set => _agent.ShowLoadingCloudSaveParent = value; }

        /// <summary>
        /// 非正常方式正常登录账户，但是登录没有正常的UI展示
        /// </summary>
        private static async Task<(bool result, string returnMsg)> BaseLogin(string account, string password,Action<Exception> exp = null, bool needSetChangeSvrMaxCount = false)
        {
            string returnMsg = string.Empty;

            (bool isThrottled, float waitTime) = FrequentCheckUtil.CheckFrequent(LOGINTAG);
            // When FrequentCheckUtil reports LOGINTAG as too frequent, three things happen and the
            // service is never called. A loader is shown for waitTime instead of the usual 15. A
            // login-failure event is raised with reason FrequentClick. Its account type is
            // inferred from the raw account text.
            if (isThrottled)
            {
                CommonUiUtil.ShowLoadingWindow(ShowLoadingTransformParent, waitTime);

                var type = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
                AccountStateManager.Instance.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(type, "FrequentClick")
                }));

                // BaseLogin does not show this text itself. DefaultLogin and EmailOrPhoneLogin
                // show it, because it becomes their final tuple.
                return (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/operate_too_ofen", "操作频繁，请稍后重试"));
            }

            // The loader gets 15 as its duration argument. It is hidden explicitly once the
            // service call returns, whether the login succeeded or not.
            CommonUiUtil.ShowLoadingWindow(ShowLoadingTransformParent, 15);

            // exp is passed on so that an exception raised inside the service can reach the
            // caller's own tuple instead of this return value.
            var result = await _agent.BaseLogin(account,password, exp, needSetChangeSvrMaxCount);

            CommonUiUtil.HideLoadingWindow(ShowLoadingTransformParent);
            return result;
        }

        /// <summary>
        /// 使用上一次登录记录尝试登录
        /// </summary>
        public static async Task<(bool, string)> DefaultLogin()
        {
            (bool result, string returnMsg) expResult = default;
            // expResult starts as default, which is (false, null). Only a call of exp gives it a
            // message, and that is how the code after the login tells a reported exception from a
            // normal result.
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            Singleton<LogHelper>.Instance.Log("LastLoginSuccessAccount :" + AccountStateManager.Instance.Cache.LastLoginSuccessAccount);

            // This is the preset failure. If either cached field is null or empty, no login is
            // attempted, and this no-cache text is what gets shown and returned.
            var result = (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/no_cache_data", "默认登录失败：没有缓存数据"));
            if (!string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessAccount) && !string.IsNullOrEmpty(AccountStateManager.Instance.Cache.LastLoginSuccessPassword))
            {
                // The cached pair is sent as stored, without the format checks that
                // EmailOrPhoneLogin applies to typed input.
                result = await BaseLogin(AccountStateManager.Instance.Cache.LastLoginSuccessAccount, AccountStateManager.Instance.Cache.LastLoginSuccessPassword, exp, true);
            }

            // The service result is used unless exp ran. For example, after an exception reported
            // through exp, expResult is (false, server_error text) and replaces whatever BaseLogin
            // returned. With no exception it stays (false, null), so result is used.
            var fResult = !expResult.result && expResult.returnMsg == null ? result : expResult;

            // The message is shown on success and failure alike, including the no-cache case.
            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.Item2, 4);

            return fResult;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public static (bool, string) Logout()
        {
            // LoginBy is read before _agent.Logout(). The third-party branch therefore uses the
            // login source the session had before logging out, whatever Logout does to the
            // session.
            UniversalSdkType loginBy = AccountStateManager.Instance.State.Session.LoginBy;
            var result = _agent.Logout();
            // The Google or VKontakte SDK logout runs only when the local logout reports success.
            // If the hub returns a null agent, that step is skipped.
            if (result.Item1)
            {
                //外部sdk的话退出登录
                if (loginBy == UniversalSdkType.Google || loginBy == UniversalSdkType.VKontakte)
                {
                    var accountAgent = new BraroNia.Services.Core.AgentAdaptor().AgentHub.GetAccountAgent(loginBy);
                    if (accountAgent != null)
                    {
                        accountAgent.callLogout("");
                    }

                }

            }
            // The message is shown whatever the outcome, after any third-party logout has run.
            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, result.Item2, 4);

            return result;
        }

        /// <summary>
        /// 外部退出登录，因为todo列表问题导致即使退出登录也需要保留一次的登录的基本信息，再次退出登录的时候就要把信息清空保证毫无痕迹
        /// </summary>
        public static void ExternalLogout()
        {
            //外部sdk的话退出登录
            if (AccountStateManager.Instance.State.Session.LoginBy == UniversalSdkType.Google || AccountStateManager.Instance.State.Session.LoginBy == UniversalSdkType.VKontakte)
            {
                // Unlike Logout, the third-party SDK logout here runs before the local state is
                // cleared and does not depend on any result.
                var accountAgent = new BraroNia.Services.Core.AgentAdaptor().AgentHub.GetAccountAgent(AccountStateManager.Instance.State.Session.LoginBy);
                accountAgent.callLogout("");
            }

            //清空登录的基本信息
            AccountStateManager.Instance.ExternalLogout();

            // The success text is always shown, and nothing is returned to the caller.
            var tips = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/logout_success", "退出登录成功");
            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, tips, 4);
        }

        /// <summary>
        /// controller传account
        ///     下一层无论是email或者phonenumber传的都是account
        /// view层用户输入什么传什么
        /// </summary>
        public static async Task<(bool, string)> EmailOrPhoneLogin(string account, string password)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            // Both checkers share returnMsg through ref, and each writes to it only when its input
            // fails. The password checker runs second. With both inputs invalid, the password
            // message is the one shown; with only the account bad, the account message survives.
            var (result, returnMsg) = (false, string.Empty);

            // CheckAccountValid accepts any valid phone number or email.
            var (isValidAccount, _) = CheckAccountValid(account, ref returnMsg);
            bool legalPassword = CheckLoginPasswordValid(password, ref returnMsg);

            if(!isValidAccount || !legalPassword)
            {
                //非法输入的时候叫上报曝光事件
                UniversalSdkType accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(account);

                // The reason code depends on which check failed. Both bad gives
                // InvalidAccount&Password, only the account gives InvalidAccount, and only the
                // password gives InvalidPassword.
                var errorStr = !isValidAccount && !legalPassword ? "InvalidAccount&Password" : !isValidAccount ? "InvalidAccount" : "InvalidPassword";

                AccountStateManager.Instance.Events.OnLoginResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(accountType, errorStr)
                }));

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);


                return (false, returnMsg);
            }

            

            //如果插件里面直接报了异常那么就是用expFunc返回对应的错误
            (result, returnMsg) = await BaseLogin(account, password, exp, true);

            // As in DefaultLogin, an exception reported through exp replaces BaseLogin's tuple.
            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            var login =  Singleton<Localization>.Instance.GetNetLocalization("cloudsave/login_error", "登录失败");
            // The two texts form (false, "<login>: <user_notfound>"). With the fallbacks that is
            // (false, "登录失败: 该账号未注册，请注册后重新登录"). The tuple != below compares both elements. Only a
            // failure carrying exactly this text skips the toast, and the tuple is still returned.
            var user_notfound = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_fount_account", "该账号未注册，请注册后重新登录");
            //确保用户不会同时收到两条相同的错误提示
            if ((false, $"{login}: {user_notfound}") != fResult)
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }
        #endregion


        #region 登录注册

        /// <summary>
        /// 注册基础方法
        /// </summary>
        private static async Task<(bool result, string returnMsg)> BaseRegister(string account, string code, string password, string confirmPassword, Action<Exception> exp = null)
        {
            string returnMsg = string.Empty;

            // The confirmation check comes before throttling, so a mismatch returns without
            // calling CheckFrequent for REGISTETAG. The != comparison is ordinal, so passwords
            // that differ only in case or trailing spaces count as a mismatch.
            if (confirmPassword != password)
            {
                var msg = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/different_password", "两次输入密码不一致，请检查密码");

                CloudSaveUiUtil.OnPasswordDiffAction();


                UniversalSdkType accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
                AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(accountType, "PasswordDifferent")
                }));

                // No toast is shown here. EmailRegiste and PhoneRegiste show the returned text as
                // their final message.
                return (false, msg);
            }

            (bool isThrottled, float waitTime) = FrequentCheckUtil.CheckFrequent(REGISTETAG);
            // Throttled as with login. The rejection is reported as a sign-up failure with
            // "FrequentClick".
            if (isThrottled)
            {
                CommonUiUtil.ShowLoadingWindow(ShowLoadingTransformParent, waitTime);

                UniversalSdkType accountType = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
                AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(accountType, "FrequentClick")
                }));

                return (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/operate_too_ofen", "操作频繁，请稍后重试"));
            }

            // On the normal path the loader gets 15. The service receives the verification code,
            // and the loader is hidden before the tuple goes back to the caller.
            CommonUiUtil.ShowLoadingWindow(ShowLoadingTransformParent, 15);

            var registerResult = await _agent.BaseRegister(account, code, password, exp);

            CommonUiUtil.HideLoadingWindow(ShowLoadingTransformParent);
            return registerResult;
        }
        /// <summary>
        /// 公共注册接口
        /// </summary>
        public static async Task<(bool, string)> CommonRegiste(string registeAccount, string verificationCode, string password, string confirmPassword)
        {
            (bool, string) returnResult;

            // Email is tested before phone. Text that matches neither goes to ChannelUidRegiste,
            // which refuses it without calling the service.
            if (Utils.RegexUtil.IsEmail(registeAccount))
            {
                returnResult = await EmailRegiste(registeAccount, verificationCode, password, confirmPassword);
            }
            else if (Utils.RegexUtil.IsPhoneNumber(registeAccount))
            {
                returnResult = await PhoneRegiste(registeAccount, verificationCode, password, confirmPassword);
            }
            else
            {
                returnResult = await ChannelUidRegiste();
            }
            return returnResult;
        }

        /// <summary>
        /// 渠道账号注册: no service registers a channel UID, so the input is refused as an invalid
        /// account, as the other registrations refuse it.
        /// </summary>
        public static Task<(bool, string)> ChannelUidRegiste()
        {
            // The result completes synchronously through Task.FromResult. The text shown is the
            // same account-invalid message that CheckAccountValid uses.
            var returnMsg = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/account_invalid", "账号格式不正确");
            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
            return Task.FromResult((false, returnMsg));
        }

        /// <summary>
        /// 邮箱注册
        /// </summary>
        public static async Task<(bool, string)> EmailRegiste(string email,string verificationCode, string password, string confirmPassword)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            var (result, returnMsg) = (false, string.Empty);

            // CheckAccountValid also accepts phone numbers, so isValidAccount alone does not prove
            // this is an email. The IsEmail test further down catches that case.
            var (isValidAccount, _) = CheckAccountValid(email, ref returnMsg);
            // ValidatePassword's message replaces whatever CheckAccountValid wrote just before only
            // when the password is invalid, so it is the one shown when both are.
            bool legalPassword = Utils.RegexUtil.ValidatePassword(password, out var passwordMsg);
            returnMsg = legalPassword ? returnMsg : passwordMsg;

            if (!isValidAccount || !legalPassword)
            {
                //非法输入的时候叫上报曝光事件
                var errorStr = !isValidAccount && !legalPassword ? "InvalidAccount&Password" : !isValidAccount ? "InvalidAccount" : "InvalidPassword";

                // The event type is fixed to Email here rather than inferred from the text, as the
                // login path does.
                AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(UniversalSdkType.Email, errorStr)
                }));

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);


                return (false, returnMsg);
            }

            //二次检测，理论上应该不会到这里
            if (!Utils.RegexUtil.IsEmail(email))
            {
                (result, returnMsg) = (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_format_invalid", "邮箱格式不正确，请输入正确的邮箱格式"));

                // This is reached when a valid phone number is passed straight to this public
                // method. It passes CheckAccountValid but fails IsEmail, and no sign-up event is
                // raised for it.
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            (result, returnMsg) = await BaseRegister(email,verificationCode, password, confirmPassword, exp);

            // BaseRegister's confirmation and throttle failures arrive here as ordinary tuples.
            // Only an exception reported through exp replaces them.
            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result,returnMsg) : expResult;

            // The toast is shown on success too, so the service's success text reaches the user.
            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }
        /// <summary>
        /// 手机号注册
        /// </summary>
        public static async Task<(bool, string)> PhoneRegiste(string phoneNumber, string verificationCode, string password, string confirmPassword)
        {

            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            var (result, returnMsg) = (false, string.Empty);

            // The steps are the same as in EmailRegiste, with Phone as the event type. Here an
            // email passes CheckAccountValid and is stopped by the IsPhoneNumber test below.
            var (isValidAccount, _) = CheckAccountValid(phoneNumber, ref returnMsg);
            bool legalPassword = Utils.RegexUtil.ValidatePassword(password, out var passwordMsg);
            returnMsg = legalPassword ? returnMsg : passwordMsg;

            if (!isValidAccount || !legalPassword)
            {
                //非法输入的时候叫上报曝光事件
                var errorStr = !isValidAccount && !legalPassword ? "InvalidAccount&Password" : !isValidAccount ? "InvalidAccount" : "InvalidPassword";

                AccountStateManager.Instance.Events.OnSignUpResultAction(Result<AccountSuccessResult, Failure<AccountFailResult>>.Err(new Failure<AccountFailResult>()
                {
                    Error = new AccountFailResult(UniversalSdkType.Phone, errorStr)
                }));

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);


                return (false, returnMsg);
            }


            //二次检测，理论上应该不会到这里
            if (!Utils.RegexUtil.IsPhoneNumber(phoneNumber))
            {
                (result, returnMsg) = (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式"));
                // An email passed directly ends here, without a sign-up event.
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            (result, returnMsg) = await BaseRegister(phoneNumber, verificationCode, password, confirmPassword, exp);

            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        #endregion

        #region 解绑

        /// <summary>
        /// 解绑Mac地址
        /// </summary>
        public static async Task<(bool result, string returnMsg)> UnbindMac()
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            (bool result, string returnMsg) returnResult = (false, string.Empty);

            CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, 15);

            CommonUiUtil.HideLoadingWindow(ShowLoadingCloudSaveParent);

            var result = expResult;


            var fResult = !result.result && result.returnMsg == null ? returnResult : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        #endregion

        #region 修改密码

        /// <summary>
        /// 基础修改密码
        /// </summary>
        private static async Task<(bool result, string returnMsg)> BaseChangePassword(string account, string newpassword, string smsCode, Action<Exception> exp)
        {
            (bool result, string returnMsg) resultTuple = (false, string.Empty);

            (bool isThrottled, float waitTime) = FrequentCheckUtil.CheckFrequent(CLICKFORGETPASSWORDTAG);
            // When throttled, unlike login and register, no failure event is raised here, and the
            // loader uses the cloud-save parent.
            if (isThrottled)
            {
                CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, waitTime);

                resultTuple = (false, Singleton<Localization>.Instance.GetNetLocalization("cloudsave/operate_too_ofen", "操作频繁，请稍后重试"));
                return resultTuple;
            }

            // The normal path uses 10 as the loader duration and the transform parent. The
            // throttled loader above sits under the cloud-save parent instead.
            CommonUiUtil.ShowLoadingWindow(ShowLoadingTransformParent, 10);

            // The service call is picked from the account text. Phone resets with the SMS code,
            // and Email resets without it, so smsCode is ignored. Any other type skips the service
            // and returns (false, empty).
            var type = AccountStateManager.Instance.MatchAccountTypeByAccount(account);
            switch (type)
            {
                case UniversalSdkType.Phone:
                    resultTuple = await _agent.ResetPasswordByPhone(account, newpassword, smsCode, exp);
                    break;
                case UniversalSdkType.Email:
                    resultTuple = await _agent.ResetPasswordByEmail(account, newpassword, exp);
                    break;


                default:
                    break;
            }


            // The loader is hidden on every path that was not throttled, including the default
            // case.
            CommonUiUtil.HideLoadingWindow(ShowLoadingTransformParent);
            return resultTuple;
        }

        /// <summary>
        /// 公共忘记密码
        /// </summary>
        public static async Task<(bool, string)> CommonChangePassword(string account, string newpassword, string confirmPassword, string smdCode = "")
        {
            (bool result, string returnMsg) = (false, String.Empty);

            //比较任何情况下验证码种类和账户种类要一致
            if (Utils.RegexUtil.IsEmail(account) && AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Email))
            {
                (result, returnMsg) = await EmailChangePassword(account, newpassword, confirmPassword);
            }
            else if (Utils.RegexUtil.IsPhoneNumber(account) && AccountStateManager.Instance.AcceptLoginType(UniversalSdkType.Phone))
            {
                (result, returnMsg) = await PhoneChangePassword(account, newpassword, confirmPassword, smdCode);
            }
            else
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/account_invalid", "账号格式不正确")}");
                // This branch is reached when the text matches neither format, or when
                // AccountStateManager does not accept the matching login type. For example, a
                // well-formed email lands here while Email logins are not accepted.
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
            }


            // The Email and Phone variants show their own toasts, so only this fallback branch
            // shows one here.
            return (result, returnMsg);
        }
        /// <summary>
        /// 邮箱忘记密码
        /// </summary>
        public static async Task<(bool, string)> EmailChangePassword(string account, string newpassword, string confirmPassword)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };


            var (result, returnMsg) = (false, string.Empty);

            // The checks run in order: format, then confirmation, then password rules. The first
            // failure shows its text and returns without any service call.
            if (!Utils.RegexUtil.IsEmail(account))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_format_invalid", "邮箱格式不正确，请输入正确的邮箱格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            // A mismatch also calls OnPasswordDiffAction before the toast.
            if (newpassword != confirmPassword)
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/different_password", "两次输入密码不一致，请检查密码")}");

                //清空错误信息   
                CloudSaveUiUtil.OnPasswordDiffAction();

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            returnMsg = string.Empty;

            // IsEmail already passed, so CheckAccountValid succeeds here and the || moves on to
            // ValidatePassword. When the password fails, the out message from ValidatePassword is
            // the one shown. This is the same rule EmailRegiste applies, not
            // CheckLoginPasswordValid.
            if (!CheckAccountValid(account, ref returnMsg).Item1 || !Utils.RegexUtil.ValidatePassword(newpassword, out returnMsg))
            {
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (false, returnMsg);
            }
            (result, returnMsg) = await BaseChangePassword(account,newpassword, "", exp);

            // An empty smsCode was sent to BaseChangePassword, which uses the code only for phone
            // accounts.
            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }
        /// <summary>
        /// 手机忘记密码
        /// </summary>
        public static async Task<(bool, string)> PhoneChangePassword(string account, string newpassword, string confirmPassword, string smsCode)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };


            var (result, returnMsg) = (false, string.Empty);
            if (!Utils.RegexUtil.IsPhoneNumber(account))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            // The SMS code must pass IsSixNumber before any password check, the same rule
            // VerifySmsCode applies.
            if (!Utils.RegexUtil.IsSixNumber(smsCode))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/input_six_number_smscode", "请输入您收到的六位数字验证码")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            if (newpassword != confirmPassword)
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/different_password", "两次输入密码不一致，请检查密码")}");

                //清空错误信息   
                CloudSaveUiUtil.OnPasswordDiffAction();

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            returnMsg = string.Empty;

            // As in EmailChangePassword, IsPhoneNumber already passed, so only ValidatePassword
            // can fail this test and supply the message.
            if (!CheckAccountValid(account, ref returnMsg).Item1 || !Utils.RegexUtil.ValidatePassword(newpassword, out returnMsg))
            {
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (false, returnMsg);
            }
            (result, returnMsg) = await BaseChangePassword(account, newpassword, smsCode, exp);

            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        #endregion

        #region 绑定账户

        /// <summary>
        /// 用户已经使用Email登录，使用此方法可以绑定Phone账户
        /// </summary>
        public static async Task<(bool, string)> EmailAccountBindPhone(string phone)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };


            var (result, returnMsg) = (false, string.Empty);
            // Only the phone format is checked locally. There is no throttle and no loader around
            // this service call, and the login status is not checked here.
            if (!Utils.RegexUtil.IsPhoneNumber(phone))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            (result, returnMsg) = await _agent.EmailAccountBindPhone(phone, exp);

            var (real, realReturnMsg) = expResult;

            // As elsewhere, an exception reported through exp replaces the service's tuple.
            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        #endregion

        #region 更改账户

        /// <summary>
        /// 更改账户的基础方法：这是一个单纯的方法，不做任何参数合法性检验、登录状态检测
        /// </summary>
        private static async Task<(bool result, string returnMsg)> BaseChangeAccount(string newAccount,Action<Exception> exp)
        {
            return await _agent.BaseChangeAccount(newAccount,exp);
        }

        /// <summary>
        /// 更新账户
        /// </summary>
        public static async Task<(bool, string)> CommonChangeAccount(string newAccount, string confirmNewAccount)
        {
            (bool result, string returnMsg) resultTuple = (false, string.Empty);

            // Any status other than LoggedIn stops here with the not-logged-in toast.
            if (AccountStateManager.Instance.State.Status != LoginStatus.LoggedIn)
            {
                resultTuple = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/not_login", "您尚未登录，请先登录")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, resultTuple.returnMsg, 4);
                return resultTuple;
            }

            // The current login panel type, not the text of newAccount, picks the flow.
            // PhoneOrEmail goes to the phone change and drops confirmNewAccount, and EmailOnly
            // goes to the email change. Other panel types are refused with the channel-account
            // message.
            switch (AccountStateManager.Instance.State.View.LoginPlaneType)
            {
                case LoginPlaneType.PhoneOrEmail:
                    {
                        resultTuple = await PhoneChangeAccount(newAccount);
                    }
                    break;
                case LoginPlaneType.EmailOnly:
                    {
                        resultTuple = await EmailChangeAccount(newAccount, confirmNewAccount);
                    }
                    break;
                default:
                    resultTuple = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/uid_account_cannot_change_account", "渠道账号不允许修改账户")}");
                    CommonUiUtil.ShowMsg(ShowLoadingTransformParent, resultTuple.returnMsg, 4);

                    break;
            }
            return resultTuple;
        }

        /// <summary>
        /// 邮箱修改账户
        /// </summary>
        public static async Task<(bool, string)> EmailChangeAccount(string newAccount, string confirmNewAccount)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };



            var (result, returnMsg) = (false, string.Empty);

            // Empty text, the address the user already has, and non-email text all get the same
            // email-format message. Re-entering the current email, for example, is reported as a
            // format error.
            if (newAccount.Length == 0 || newAccount == AccountStateManager.Instance.State.User.Email || !Utils.RegexUtil.IsEmail(newAccount))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/email_format_invalid", "邮箱格式不正确，请输入正确的邮箱格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }
            // The comparison is ordinal and case-sensitive, so the same address typed with
            // different case counts as a different account.
            if (newAccount != confirmNewAccount)
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/different_account", "两次输入账户不一致，请检查账户")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }


            returnMsg = string.Empty;

            if (!CheckAccountValid(newAccount, ref returnMsg).Item1)
            {
                return (false, returnMsg);
            }
            (result, returnMsg) = await BaseChangeAccount(newAccount,exp);

            var (real, realReturnMsg) = expResult;

            // An exception reported through exp replaces BaseChangeAccount's tuple.
            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        /// <summary>
        /// 手机修改账户
        /// </summary>
        public static async Task<(bool, string)> PhoneChangeAccount(string newAccount)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };

            var (result, returnMsg) = (false, string.Empty);


            // Unlike the email flow, re-entering the current number gets its own message, checked
            // after the format test.
            if (newAccount.Length == 0 || !Utils.RegexUtil.IsPhoneNumber(newAccount))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            if (newAccount == AccountStateManager.Instance.State.User.Phone)
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/change_phonenumber_different", "请修改不同的手机号")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }


            returnMsg = string.Empty;

            if (!CheckAccountValid(newAccount, ref returnMsg).Item1)
            {
                return (false, returnMsg);
            }

            (result, returnMsg) = await BaseChangeAccount(newAccount,exp);

            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }

        /// <summary>
        /// 验证验证码
        /// </summary>
        public static async Task<(bool, string)> VerifySmsCode(string phoneNumber, string smsCode)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;
            Action<Exception> exp = a =>
            {
                expResult = (false, expFunc(a));
            };


            var (result, returnMsg) = (false, string.Empty);


            // The format checks come first, so malformed input is rejected without any
            // CheckFrequent call under VERIFYSMSCODETAG.
            if (!Utils.RegexUtil.IsPhoneNumber(phoneNumber))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            if (!Utils.RegexUtil.IsSixNumber(smsCode))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/input_six_number_smscode", "请输入您收到的六位数字验证码")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            var (isThrottled, waitTime) = FrequentCheckUtil.CheckFrequent(VERIFYSMSCODETAG);
            // A throttled verify shows a loader under the cloud-save parent for waitTime and also
            // a toast. The service call itself runs with no loader.
            if (isThrottled)
            {
                CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, waitTime);

                result = false;
                returnMsg = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/operate_too_ofen", "操作频繁，请稍后重试");

                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            (result, returnMsg) = await _agent.VerifySmsCode(phoneNumber, smsCode, exp);

            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }
        #endregion

        #endregion
        #region 公共方法：登录、调用牧场、
        /// <summary>
        /// 发送短信验证码
        /// </summary>
        public static async Task<(bool, string)> SendSmsCode(string phoneNumber)
        {
            //exception的异常信息
            (bool result, string returnMsg) expResult = default;


            // result and returnMsg are captured by both dialog callbacks. Their final values are
            // taken from tcs.Task below.
            var (result, returnMsg) = (false, string.Empty);


            if (!Utils.RegexUtil.IsPhoneNumber(phoneNumber))
            {
                (result, returnMsg) = (false, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/phone_format_invalid", "手机号格式不正确，请输入正确的手机号格式")}");
                CommonUiUtil.ShowMsg(ShowLoadingTransformParent, returnMsg, 4);
                return (result, returnMsg);
            }

            // The task completes only through the dialog callbacks, which turns the confirm/cancel
            // dialog into a result that can be awaited.
            TaskCompletionSource<(bool, string)> tcs = new TaskCompletionSource<(bool, string)>();

            // An async lambda assigned to Action runs as async void. The dialog does not await it,
            // and its outcome travels back only through tcs.
            Action onConfirm = async () =>
            {
                var (isThrottled, waitTime) = FrequentCheckUtil.CheckFrequent(SENDSMSCODETAG);
                if (isThrottled)
                {
                    // A throttled send shows a loader of random length and does not call the
                    // service. NextDouble is in [0, 1), so the value passed lies between 1 and
                    // just under 2.
                    CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, (float)(new System.Random().NextDouble() + 1));

                    result = false;
                    returnMsg = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/operate_too_ofen", "操作频繁，请稍后重试");
                    tcs.TrySetResult((result, returnMsg));
                    return;
                }

                CommonUiUtil.ShowLoadingWindow(ShowLoadingCloudSaveParent, 15);

                // exp is created only when the user confirms and the send is not throttled. On the
                // cancel and throttle paths expResult stays default.
                Action<Exception> exp = (a) =>
                {
                    expResult = (false, expFunc(a));
                };

                (result, returnMsg) = await _agent.SendSmsCode(phoneNumber, exp);

                // On success, the countdown text is set from the freeze time stored under the same
                // SENDSMSCODETAG used for throttling.
                if (result)
                {
                    //设置及时等待时间
                    CommonUiUtil.SetWaitSmsText(FrequentCheckUtil.GetFreezeTime(SENDSMSCODETAG, false));
                }

                //回调函数
                tcs.TrySetResult((result, returnMsg));

                CommonUiUtil.HideLoadingWindow(ShowLoadingCloudSaveParent);
            };

           
            // A cancel completes tcs with a normal (false, user_cancel text) tuple instead of an
            // exception. The await below therefore does not throw on cancel, and the text is shown
            // as a toast like any failure.
            Action onCancel = () =>
            {
                //不能简单的用onCancle(tcs?.TrySetException(new OperationCanceledException()));
                result = false;
                returnMsg = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/user_cancel", "取消发送");
                tcs.TrySetResult((result, returnMsg));

            };

            //触发弹窗
            CommonUiUtil.ShowDialogWindow(ShowLoadingCloudSaveParent, $"{Singleton<Localization>.Instance.GetNetLocalization("cloudsave/confirm_phone_number", "确认手机号码")}", string.Format(Singleton<Localization>.Instance.GetNetLocalization("cloudsave/goto_send_smdcode", "我们将发送验证码短信到这个号码 +86 {0}"), phoneNumber), onConfirm, onCancel, CommonUiUtil.DialogOption.Both);
            // The await only finishes once the dialog calls onConfirm or onCancel. Each completes
            // tcs through TrySetResult, so a second completion is ignored and never throws.
            (result, returnMsg) = await tcs.Task;

            // expResult holds a message only if the service reported an exception during a
            // confirmed send.
            var (real, realReturnMsg) = expResult;

            var fResult = !real && realReturnMsg == null ? (result, returnMsg) : expResult;

            CommonUiUtil.ShowMsg(ShowLoadingTransformParent, fResult.returnMsg, 4);

            return fResult;
        }
        #endregion

        #region 校验方法 -- 手机号合法性、邮箱合法性、验证码长度限制、密码长度限制

        /// <summary>
        /// Phone is tested before email, so text matching both is reported as Phone. checkResult is
        /// written only on failure. The failure tuple carries default(LoginType), which every
        /// caller in this class discards.
        /// </summary>
        public static (bool, LoginType) CheckAccountValid(string str, ref string checkResult)
        {
            if (Utils.RegexUtil.IsPhoneNumber(str))
            {
                return (true, LoginType.Phone);
            }
            else if (Utils.RegexUtil.IsEmail(str))
            {
                return (true, LoginType.Email);
            }
            else
            {
                checkResult = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/account_invalid", "账号格式不正确");
                return (false, default);
            }
        }

        /// <summary>
        /// The rule accepts 6 to 32 characters inclusive and leaves checkResult untouched on
        /// success. Null, empty or all-whitespace text fails first. Other text is judged only by
        /// length, so "abc de" (6 characters) passes despite its space. For example, 5 characters
        /// gives pass_short and 33 gives pass_long.
        /// </summary>
        public static bool CheckLoginPasswordValid(string str, ref string checkResult)
        {
            bool result = true;

            if (string.IsNullOrWhiteSpace(str))
            {
                result = false;
                checkResult = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/password_cannot_contain_blank", "密码格式错误，请确保密码中不含空格");

            }
            else if (str.Length < 6)
            {
                result = false;
                checkResult = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/pass_short", "密码长度过短，至少需要6位");

            }
            else if (str.Length > 32)
            {
                result = false;
                checkResult = Singleton<Localization>.Instance.GetNetLocalization("cloudsave/pass_long", "密码长度过长，不能超过32位");

            }
            return result;
        }

        #endregion

        #region private

        /// <summary>
        /// One service instance is shared by every method here and backs both parent properties.
        /// </summary>
        private static PasswordAuthService _agent = new PasswordAuthService();

        /// <summary>
        /// The exception is logged, or a fixed text when it is null. The return value is always the
        /// same localized server-error message, so every exception reported through exp reaches the
        /// user as that one text.
        /// </summary>
        private static Func<Exception, string> expFunc = exception =>
        {
            if (exception != null)
            {
                Singleton<LogHelper>.Instance.LogError(exception);
            }
            else
            {
                Singleton<LogHelper>.Instance.LogError("异常没有捕捉到");
            }
            return Singleton<Localization>.Instance.GetNetLocalization("cloudsave/server_error", "无法连接到服务器，请稍后重试");
        };

        /// <summary>
        /// These are throttle keys for FrequentCheckUtil, one per operation. SendSmsCode reads its
        /// freeze time back under the same key it throttles with, so both of those uses must keep
        /// the same constant.
        /// </summary>
        public const string REGISTETAG = "RegisteTag";
        public const string LOGINTAG = "LoginTag";
        public const string CLICKFORGETPASSWORDTAG = "ClickForgetPasswordTag";
        public const string SENDSMSCODETAG = "SendSmsCodeTag";
        public const string VERIFYSMSCODETAG = "VerifySMSCodeTag";

        public enum DataType
        {
            Email,
            Phone,
            DeviceId,
            UUID,
            CloudSaveIdentify
        }



        #endregion
    }
}
