// Stand-in for the I2 Localization plug-in's LocalizationManager (I2.Loc). A working lookup: it
// translates terms from the language data it is given. The project ships none, so a test gives it
// through SetLanguageData. A term missing from the current language gives an empty string, which the
// callers format, show or treat as "no text" (StoreSquareItem.SetBadge).
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // Language code -> (term -> translation).
        static readonly Dictionary<string, Dictionary<string, string>> _languages =
            new Dictionary<string, Dictionary<string, string>>();

        static string _currentLanguageCode;

        // The language terms are looked up in. Until one is set it is the first language given to
        // SetLanguageData (null when none was given).
        public static string CurrentLanguageCode
        {
            get { return _currentLanguageCode; }
            set { _currentLanguageCode = value; }
        }

        /// <summary>
        /// Test hook: gives the translations of one language (term -> text), replacing what that
        /// language had. null removes the language.
        /// </summary>
        public static void SetLanguageData(string languageCode, IDictionary<string, string> terms)
        {
            if (terms == null)
            {
                _languages.Remove(languageCode);
                return;
            }
            _languages[languageCode] = new Dictionary<string, string>(terms);
            if (_currentLanguageCode == null)
                _currentLanguageCode = languageCode;
        }

        // The right-to-left and parameter options change nothing for the languages given here.
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null)
        {
            string languageCode = overrideLanguage ?? _currentLanguageCode;
            Dictionary<string, string> terms;
            string translation;
            if (Term != null && languageCode != null && _languages.TryGetValue(languageCode, out terms)
                && terms.TryGetValue(Term, out translation) && translation != null)
            {
                return translation;
            }
            return string.Empty;
        }
    }
}
