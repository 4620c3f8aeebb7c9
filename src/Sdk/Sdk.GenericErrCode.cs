namespace BraroNia.Services.Accounts.Sdk
{
    /// <summary>
    /// Generic result codes: Ok is 200, and errors run from 10000 to 10009.
    /// </summary>
    public enum GenericErrCode : int
    {
        /// <summary>
        /// A zero-initialized value matches no member, so it reads as neither Ok nor any error.
        /// </summary>
        Ok = 200,
        InvalidArgument = 10000,
        Unauthenticated = 10001,
        FunctionNotFound = 10002,
        UnExpectError = 10003,
        PlayerHasBeenBanned = 10004,
        NetworkUnavailable = 10005,
        Timeout = 10006,
        ServiceUnavailable = 10007,
        NativeClientError = 10008,
        ClientUnExpectError = 10009,
    }
}
