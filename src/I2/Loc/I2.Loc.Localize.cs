using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.I2.Loc
{
    /// <summary>
    /// Puts the term's translation on the object's Text, again when the object is enabled, and on
    /// each language change. A term with no translation leaves the text as it is.
    /// </summary>
    public class Localize : MonoBehaviour
    {
        private string term;

        public string Term
        {
            get => term;
            set
            {
                term = value;
                OnLocalize();
            }
        }

        void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        public void OnLocalize()
        {
            var translation = LocalizationManager.GetTermTranslation(term);
            if (!string.IsNullOrEmpty(translation))
            {
                GetComponent<Text>().text = translation;
            }
        }
    }
}
