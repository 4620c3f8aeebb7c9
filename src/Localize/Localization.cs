/*
 * Serves as a process-wide localization entry point that forwards every lookup to an ILocalization
 * supplied later through Inject. Until one is injected, the lookups and CurrentLanguage return the
 * caller's default or an empty string, and setting CurrentLanguage does nothing. InjectEvent and
 * RemoveEvent need an injected implementation. Inject detaches the previous implementation's
 * events before attaching the new one.
 */
using System;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;

namespace BraroNia.Services.Accounts.Localize
{
    public class Localization : Singleton<Localization>, Inject<ILocalization>, ILocalization
    {
        private ILocalization _localization;

        public static ServerLanguage ClientLanguage2ServerLanguage(string clientLanguageString)
        {
            // Parsing ignores case, and Enum.TryParse also accepts numeric text. Any string that
            // matches no ClientLanguage member falls back to En.
            if (!Enum.TryParse(clientLanguageString, true, out ClientLanguage result))
            {
                return ServerLanguage.En;
            }
            
            return ClientLanguage2ServerLanguage(result);
        }
        
        public static ServerLanguage ClientLanguage2ServerLanguage(ClientLanguage clientLanguage)
        {
            // The cast keeps the numeric value, so each ClientLanguage must share its number with
            // the matching ServerLanguage member. A value with no counterpart yields an undefined
            // ServerLanguage instead of failing.
            return (ServerLanguage)clientLanguage;
        }

        public Action OnLocalizeEvent;

        public string GetErrorCodeLocalization(LegacyErrCode err, string defaultStr = "")
        {
            if (_localization == null)
            {
                return defaultStr;
            }
            
            return _localization.GetErrorCodeLocalization(err, defaultStr);
        }

        public void InjectEvent()
        {
            _localization.InjectEvent();
        }

        public void RemoveEvent()
        {
            _localization.RemoveEvent();
        }

        public string GetNetLocalization(string key, string defaultStr = "")
        {
            if (_localization == null)
            {
                return defaultStr;
            }

            // Passes null as the language, leaving that choice to the injected implementation.
            return _localization.GetNetLocalization(key, null, defaultStr);
        }

        public string CurrentLanguage
        {
            get
            {
                if (_localization == null)
                {
                    return string.Empty;
                }
                
                return _localization.CurrentLanguage;
            }
            set
            {
                if (_localization != null)
                {
                    _localization.CurrentLanguage = value;
                }
            }
        }

        public string GetNetLocalization(string key, string language, string defaultStr = "")
        {
            if (_localization == null)
            {
                return defaultStr;
            }
            
            return _localization.GetNetLocalization(key, language, defaultStr);
        }

        public void Inject(ILocalization t)
        {
            // Detaching the old implementation first stops it from still reacting to events after
            // it is replaced.
            if(_localization != null)
            {
                _localization.RemoveEvent();
            }
            _localization = t;
            // t must be non-null: it is stored before this call, so a null argument throws here
            // and leaves the facade empty.
            _localization.InjectEvent();
        }
    }
}
