using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// The localizer over LanguageManager's selected language set (after LoadLanguageSets): a key
    /// missing from the set comes back as given.
    /// </summary>
    public class LanguageSetLocalizer : ILocalizer
    {
        public static ILocalizer GetLocalizer()
        {
            return new LanguageSetLocalizer();
        }

        private static LanguageXML Set
        {
            get
            {
                var lang = LanguageManager.SelectedLanguage ?? LanguageManager.MasterLanguageSet;
                return lang != null ? lang.CombinedSet : null;
            }
        }

        public string LOC(string rawText)
        {
            TextResource res;
            if (rawText != null && Set != null && Set.ResourceDict.TryGetValue(rawText, out res))
                return res.Value;
            return rawText;
        }

        public string GetDataDisplayName(string rawText)
        {
            TextResource res;
            if (rawText != null && Set != null && Set.DataNamesDict.TryGetValue(rawText, out res))
                return res.Value;
            return rawText;
        }

        public string GetBrandKey(string key)
        {
            TextResource res;
            if (key != null && Set != null && Set.ResourceDict.TryGetValue(key, out res))
                return res.Value;
            return "";
        }

        public string GetErrorDescription(int errorID)
        {
            ErrorResource res;
            if (Set != null && Set.ErrorDict.TryGetValue(errorID, out res))
                return res.Value;
            return "Error " + errorID;
        }
    }
}
