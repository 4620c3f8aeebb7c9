namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// A call to the sign-in service that did not succeed: StatusCode and Response carry the HTTP
    /// status and raw body.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NSwag", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response == null ? "(null)" : response.Substring(0, response.Length >= 512 ? 512 : response.Length)), innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public override string ToString()
        {
            return string.Format("HTTP Response: \n\n{0}\n\n{1}", Response, base.ToString());
        }
    }

    /// <summary>
    /// A refusal whose body was read as TResult (HTTP 400 with an ErrorResponse).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("NSwag", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, TResult result, System.Exception innerException)
            : base(message, statusCode, response, innerException)
        {
            Result = result;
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
