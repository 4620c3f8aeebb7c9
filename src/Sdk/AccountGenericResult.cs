/*
 * Defines the outcome types for account SDK operations: a result type whose success side is
 * AccountSuccessResult and whose failure side wraps AccountFailResult in Failure. Both payloads
 * record which SDK type produced them and whether the call was a renewal. Every failure
 * constructor chains into the seven-argument one, so any field a caller omits ends up as 0 for
 * codes and string.Empty for text, never null.
 */
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Empty subclass that fixes the generic arguments, so callers can name one type for either an
    /// account success or an account failure.
    /// </summary>
    public class AccountGenericResult : Result<AccountSuccessResult, Failure<AccountFailResult>>
    {
    }

    /// <summary>
    /// Because this is a struct, each assignment or argument passes a separate copy, and changing a
    /// field on one copy leaves the others as they were.
    /// </summary>
    public struct AccountSuccessResult
    {
        public CoreKit.Config.UniversalSdkType SdkType;
        public bool IsRenew;

        public AccountSuccessResult(CoreKit.Config.UniversalSdkType sdkType) : this(sdkType, false)
        {
        }

        public AccountSuccessResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew)
        {
            SdkType = sdkType;
            IsRenew = isRenew;
        }
    }

    public struct AccountFailResult
    {
        public CoreKit.Config.UniversalSdkType SdkType;
        public bool IsRenew;
        public int ErrCode;
        public string ErrMsg;
        public int OriginErrCode;
        public string OriginErrMsg;
        public string Extra;

        /// <summary>
        /// This is the only overload that sets a message without a code. For example,
        /// AccountFailResult(type, "msg") gives IsRenew false, ErrCode 0, ErrMsg "msg" and empty
        /// origin and extra fields.
        /// </summary>
        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType,
            string errMsg) : this(sdkType, false, 0, errMsg, 0, string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType) : this(sdkType, false, 0,
            string.Empty, 0,
            string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew) : this(sdkType, isRenew, 0,
            string.Empty, 0,
            string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew, int errCode) : this(sdkType,
            isRenew, errCode,
            string.Empty, 0,
            string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew, int errCode,
            string errMsg) : this(sdkType, isRenew, errCode,
            errMsg, 0,
            string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew, int errCode, string errMsg,
            int originErrCode) : this(sdkType, isRenew, errCode,
            errMsg, originErrCode,
            string.Empty, string.Empty)
        {
        }

        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew, int errCode, string errMsg,
            int originErrCode,
            string originErrMsg) : this(sdkType, isRenew, errCode, errMsg, originErrCode, originErrMsg,
            string.Empty)
        {
        }

        /// <summary>
        /// This is the only constructor that assigns the fields, and every other overload passes
        /// its defaults here. ErrCode/ErrMsg and OriginErrCode/OriginErrMsg are separate pairs, so
        /// both pairs can be filled at once.
        /// </summary>
        public AccountFailResult(CoreKit.Config.UniversalSdkType sdkType, bool isRenew, int errCode, string errMsg,
            int originErrCode,
            string originErrMsg, string extra)
        {
            SdkType = sdkType;
            IsRenew = isRenew;
            ErrCode = errCode;
            ErrMsg = errMsg;
            OriginErrCode = originErrCode;
            OriginErrMsg = originErrMsg;
            Extra = extra;
        }
    }
}
