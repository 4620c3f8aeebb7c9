namespace BraroNia.Payment.V1
{
    /// <summary>
    /// A refusal of the payment service whose body was read as TResult (HTTP 400 with an
    /// ErrorResponse); the sign-in service's exception under this namespace.
    /// </summary>
    public class ApiException<TResult> : BraroNia.Services.UserAuthService.ApiException<TResult>
    {
        public ApiException(string message, int statusCode, string response, TResult result, System.Exception innerException)
            : base(message, statusCode, response, result, innerException)
        {
        }
    }

    /// <summary>
    /// The refusal body {"error": code, "msg": text}; the shape is IdentityService's.
    /// </summary>
    [global::UnityEngine.Scripting.Preserve]
    public class ErrorResponse : BraroNia.Services.IdentityService.ErrorResponse
    {
    }
}
