/*
 * Contract for localizing network text and legacy error codes under a switchable current language.
 */
namespace BraroNia.Services.Accounts.Localize
{
    public interface ILocalization
    {
        System.String CurrentLanguage { get; set; }
    
        /// <summary>
        /// The fallback defaultStr is passed with the key and language; InjectEvent and RemoveEvent
        /// pair up for subscribing and unsubscribing.
        /// </summary>
        System.String GetNetLocalization(System.String key, System.String language, System.String defaultStr = "");
    
        System.String GetErrorCodeLocalization(BraroNia.Services.Accounts.Sdk.LegacyErrCode err, System.String defaultStr = "");
    
        void InjectEvent();
    
        void RemoveEvent();
    }
}
