/*
 * Wraps LocalizationManager for term lookup, language switching and error-message text, and
 * forwards its localize event to the Localization singleton.
 */
using BraroNia.Services.Accounts.I2.Loc;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;

namespace BraroNia.Services.Accounts
{
    public class ConcreteLocalization : ILocalization
    {
        const string ERRPREFIX = "Err/";

        public string CurrentLanguage
        {
            get => LocalizationManager.CurrentLanguage;
            set => LocalizationManager.CurrentLanguage = value;
        }
        
        public string GetNetLocalization(string key, string language, string defaultStr = "")
        {
            var str = LocalizationManager.GetTermTranslation(key, language);
            if (string.IsNullOrEmpty(str))
            {
                str = defaultStr;
            }

            return str;
        }

        public string GetErrorCodeLocalization(LegacyErrCode err, string defaultStr = "")
        {
            // A non-empty defaultStr comes back from this lookup when no term exists, so
            // ErrCodeLocalize is then never asked; the code's own name is the last resort.
            var str = GetNetLocalization(ERRPREFIX + err, null, defaultStr: defaultStr);
            
            if (string.IsNullOrEmpty(str))
            { 
                str = ErrCodeLocalize.GetMessage(err);
            }
            if (!string.IsNullOrEmpty(str))
            {
                return str;
            }
            return err.ToString();
        }

        /// <summary>
        /// Each call adds another subscription, so pair it with one RemoveEvent on this same
        /// instance.
        /// </summary>
        public void InjectEvent()
        {
            LocalizationManager.OnLocalizeEvent += LocalizeEvent;
        }

        void LocalizeEvent()
        {
            // With no listeners on the singleton, the forwarded event is simply dropped.
            Singleton<Localization>.Instance.OnLocalizeEvent?.Invoke();
        }

        public void RemoveEvent()
        {
            LocalizationManager.OnLocalizeEvent -= LocalizeEvent;
        }
    }
}
