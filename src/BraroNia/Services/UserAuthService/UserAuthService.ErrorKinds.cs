namespace BraroNia.Services.UserAuthService
{
    // The sign-in service's refusal codes (ErrorResponse.Error). A name shared with
    // AccountSdk.LoginErrorCode or GenericErrCode has that number; the others have their own,
    // from 10100 up.

    public enum LoginErrorKind : int
    {
        UserNotExists = 0,
        InvalidArgument = 10000,
        Unauthenticated = 10001,
        PlayerHasBeenBanned = 10004,
        NetworkUnavailable = 10005,
        LoginAttemptThrottled = 10101,
    }

    public enum RegisterErrorCode : int
    {
        InvalidArgument = 10000,
        UnExpectError = 10003,
        UserAlreadyExists = 10100,
    }

    public enum ResetPasswordErrCode : int
    {
        UserNotExists = 0,
        InvalidArgument = 10000,
        Unauthenticated = 10001,
    }

    public enum UpdatePasswordAuthInfoErrorKind : int
    {
        InvalidArgument = 10000,
        Unauthenticated = 10001,
        PlayerHasBeenBanned = 10004,
        AccountRebinded = 10102,
        DuplicateEmail = 10103,
        DuplicatePhoneNumber = 10104,
    }

    /// <summary>
    /// Binding refusals. AlreadyExists (the identity is held by another account) is 0, the
    /// number AccountSdk.BindErrorKind gives it; Bind maps these codes to that enum.
    /// </summary>
    public enum BindingErrorKind : int
    {
        AlreadyExists = 0,
        InvalidArgument = 10000,
        Unauthenticated = 10001,
        PlayerHasBeenBanned = 10004,
    }

    public enum InspectErrorKind : int
    {
        InvalidArgument = 10000,
        NetworkUnavailable = 10005,
        NativeClientError = 10008,
    }
}
