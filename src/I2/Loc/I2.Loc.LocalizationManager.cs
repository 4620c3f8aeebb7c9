using System;
using System.Collections.Generic;
using UnityEngine;

namespace BraroNia.Services.Accounts.I2.Loc
{
    /// <summary>
    /// Holds the current language and the terms. The terms come from the text asset
    /// "I2Languages" loaded through Resources: a header line "Key", then one column a language,
    /// and a line a term, with the columns separated by tabs. Without that asset there are no
    /// languages and no terms, and callers fall back to their default texts.
    /// </summary>
    public static class LocalizationManager
    {
        private static string currentLanguage = string.Empty;
        private static List<string> languages;
        private static Dictionary<string, string[]> terms;

        public static event Action OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                if (currentLanguage == value)
                {
                    return;
                }

                currentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        public static bool HasLanguage(string language, bool allowDiscartingRegion = true, bool initialize = true, bool skipDisabled = true)
        {
            LoadSource();
            return languages.Contains(language);
        }

        public static string GetTermTranslation(string term, string language = null)
        {
            LoadSource();
            var index = languages.IndexOf(language ?? currentLanguage);
            if (term == null || index < 0 || !terms.TryGetValue(term, out var row) || row.Length <= index + 1)
            {
                return null;
            }

            return row[index + 1];
        }

        private static void LoadSource()
        {
            if (terms != null)
            {
                return;
            }

            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            var source = Resources.Load<TextAsset>("I2Languages");
            if (source == null || string.IsNullOrEmpty(source.text))
            {
                return;
            }

            var lines = source.text.Replace("\r", "").Split('\n');
            languages.AddRange(lines[0].Split('\t'));
            languages.RemoveAt(0);
            for (var i = 1; i < lines.Length; i++)
            {
                var row = lines[i].Split('\t');
                if (row[0].Length > 0)
                {
                    terms[row[0]] = row;
                }
            }
        }
    }
}
