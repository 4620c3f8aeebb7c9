namespace BraroNia.Payment.V1
{
    // The SDK-side outcomes of the payment calls. The payment service's own refusal codes
    // (ErrorResponse.Error) are the ones Features/Payment.cs switches on, kept in PayErrorCode.

    public enum ListSkuErrorKind
    {
        UnknownError,
    }

    public enum ListOrderErrorKind
    {
        UnknownError,
    }

    public enum QueryOrderErrorKind
    {
        UnknownError,
    }

    public enum PurchaseErrorKind
    {
        UnKnowError,
        InvalidArguments,
        SkuNotFound,
        Cancelled,
        NativePayFailure,
        OrderNotFound,
        OrderAlreadyClaimed,
        OrderHasBeenExpired,
    }

    public enum ClaimOrderErrorKind
    {
        UnknownError,
        InvalidArguments,
        OrderNotFound,
        OrderAlreadyClaimed,
        OrderNotClaimable,
        OrderClosed,
    }

    /// <summary>
    /// The payment service's refusal codes: 1 bad arguments, 2 no such SKU or order, 3 order
    /// already claimed, 20001 order closed, 20002 order not paid yet, 20003 order not claimable.
    /// </summary>
    public enum PayErrorCode : int
    {
        InvalidArguments = 1,
        NotFound = 2,
        OrderAlreadyClaimed = 3,
        OrderClosed = 20001,
        OrderNotPaid = 20002,
        OrderNotClaimable = 20003,
    }
}
