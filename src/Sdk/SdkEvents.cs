/*
 * Relays SDK notifications to outside listeners. Every event is static, so subscribers are shared
 * across all SdkEvents instances, and the instance methods raise them. The login, sign-up, renew,
 * logout and account change relays catch and log any exception a handler throws, so a failing
 * listener does not break the caller, such as the Renew chain. The remaining relays invoke without
 * that guard, so an exception there reaches the caller.
 */
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Sdk
{
    public class SdkEvents
    {
        public static event System.Action OnInitialized;

        public void Initialized()
        {
            OnInitialized?.Invoke();
        }

        public static event System.Action OnShowPrivacyPolicy;

        public void ShowPrivacyPolicy()
        {
            OnShowPrivacyPolicy?.Invoke();
        }

        public static event System.Func<string> OnGetLocalDataId;

        public string GetLocalDataId()
        {
            // Returns null when nobody subscribes. With several subscribers, only the last one's
            // return value comes back.
            return OnGetLocalDataId?.Invoke();
        }

        public static event System.Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>> LoginResultAction;

        public void OnLoginResultAction(
            IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            // An exception from one subscriber ends the multicast invocation, so handlers attached
            // after it do not run; the error is only logged.
            try
            {
                LoginResultAction?.Invoke(accountEventResult);
            }
            catch (System.Exception e)
            {
                LogHelper.Instance.LogError($"CloudSavaLoginResultAction Get Err:{e}");
            }
        }

        public static event System.Action<bool> LogoutAction;

        public void OnLogoutAction(bool logoutSuccess)
        {
            try
            {
                LogoutAction?.Invoke(logoutSuccess);
            }
            catch (System.Exception ex)
            {
                LogHelper.Instance.LogError($"LogOutAction Get Err:{ex}");
            }
        }

        public static event System.Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>>
            SignUpResultAction;

        public void OnSignUpResultAction(
            IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            try
            {
                SignUpResultAction?.Invoke(accountEventResult);
            }
            catch (System.Exception e)
            {
                LogHelper.Instance.LogError($"RegisteResultAction Get Err:{e}");
            }
        }

        public static event System.Action<IResult<SdkState, Failure<AccountSdk.LoginErrorCode>>> OnAccountChange;

        public void OnAccountChanged(IResult<SdkState, Failure<AccountSdk.LoginErrorCode>> result)
        {
            try
            {
                OnAccountChange?.Invoke(result);
            }
            catch (System.Exception e)
            {
                LogHelper.Instance.LogError($"OnChangeAccount Get Err:{e}");
            }
        }

        public static event System.Action<IResult<AccountSuccessResult, Failure<AccountFailResult>>>
            RenewResultAction;

        public void OnRenewResultAction(
            IResult<AccountSuccessResult, Failure<AccountFailResult>> accountEventResult)
        {
            try
            {
                RenewResultAction?.Invoke(accountEventResult);
            }
            catch (System.Exception e)
            {
                LogHelper.Instance.LogError($"RenewResultAction Get Err:{e}");
            }
        }

        public static event System.Action OnClickBindApple;

        public void ClickBindApple()
        {
            OnClickBindApple?.Invoke();
        }

        public static event System.Action OnClickBindGoogle;

        public void ClickBindGoogle()
        {
            OnClickBindGoogle?.Invoke();
        }

        public static event System.Func<bool> OnGetLegencyAvailable;

        public bool GetLegencyAvailable()
        {
            // Reports false when no handler is attached rather than invoking a null delegate. With
            // several handlers, only the last one's result counts.
            return OnGetLegencyAvailable != null && OnGetLegencyAvailable.Invoke();
        }
    }
}
