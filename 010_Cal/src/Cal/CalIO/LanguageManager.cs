/*
 * Loads the application's translation files and tracks which language is selected.
 * LoadLanguageSets reads the settings file, or falls back to defaults, and loads the master
 * language named by BaseLanguage from a Languages folder next to the resources XML. It then loads
 * every other .ccfx file in that folder as a FullLanguageSet layered over the master, and picks
 * the selected language. Each set pairs a base file with an optional "App"-prefixed overlay.
 * SetSelectedLanguage writes the choice back to the settings file, which only works after
 * LoadLanguageSets has stored the paths and settings.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// Manage Language Load ect
    /// </summary>
    public static class LanguageManager
    {
        /// <summary>
        /// Starts with an empty collection so readers see no languages, not null, before
        /// LoadLanguageSets runs.
        /// </summary>
        static LanguageManager()
        {
            SupportedLanguages = new ReadOnlyCollection<FullLanguageSet>(new List<FullLanguageSet>());
        }

        /// <summary>
        /// Kept from LoadLanguageSets so SetSelectedLanguage can save to the same settings path
        /// later; null until then.
        /// </summary>
        private static ILoaderPaths _LoaderPaths = null;

        private static LanguagesSettingXML Settings = null;

        public static FullLanguageSet MasterLanguageSet { get; private set; }
        public static ReadOnlyCollection<FullLanguageSet> SupportedLanguages { get; private set; }

        public static FullLanguageSet SelectedLanguage { get; private set; }

        public static void LoadLanguageSets(ILoaderPaths loaderPaths)
        {
            _LoaderPaths = loaderPaths;

            // Without a settings file the defaults are used, with the selected language taken from
            // the current UI culture name, for example "de-AT".
            if (File.Exists(loaderPaths.LanguagesSettingsPath))
            {
                Settings = CalXML_Writer.GetSerializedData<LanguagesSettingXML>(loaderPaths.LanguagesSettingsPath);
            }
            else
            {
                Settings = new LanguagesSettingXML();
                Settings.SelectedLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
            }

            var langs = new List<FullLanguageSet>();

            var resourcesXmlFile = new FileInfo(loaderPaths.ResourcesXmlPath);
            var langDir = new DirectoryInfo(Path.Combine(resourcesXmlFile.DirectoryName, "Languages"));

            // BaseLanguage is a file name, "English.ccfx" by default, resolved inside the
            // Languages folder.
            string masterLangPath = Path.Combine(langDir.FullName, Settings.BaseLanguage);
            MasterLanguageSet = LoadBaseLanguage(new FileInfo(masterLangPath));

            if (MasterLanguageSet != null)
            {
                langs.Add(MasterLanguageSet);
            }
            else
            {
                throw new ApplicationException("Null MasterLanguageSet initialized with " + masterLangPath);
            }

            // The master is added first, so SupportedLanguages always starts with it and is never
            // empty when selection runs below.
            foreach (var f in langDir.GetFiles("*.ccfx"))
            {
                // Files whose names start with "App" are overlays, loaded together with their base
                // file rather than listed as languages of their own.
                if (f.Name.IndexOf("App") == 0)
                    continue;

                if (MasterLanguageSet == null || f.FullName != MasterLanguageSet.LanguageFile.FullName)
                {
                    // A missing overlay comes back as an empty LanguageXML, not null; a base file
                    // only drops out when it cannot be read by either parse path.
                    LanguageXML baseSet = LoadLanguage(f);

                    if (baseSet == null)
                        continue;
                    LanguageXML appSet = null;

                    if (baseSet != null)
                    {
                        appSet = LoadLanguage(new FileInfo(Path.Combine(f.DirectoryName, "App" + f.Name)));
                    }

                    // Each language is built over the master's combined set, so its MissingEntries
                    // counts against the master.
                    var fullset = new FullLanguageSet(f, MasterLanguageSet?.CombinedSet, baseSet, appSet);

                    langs.Add(fullset);
                }
            }

            SupportedLanguages = new ReadOnlyCollection<FullLanguageSet>(langs);

            // Selection falls through three steps: exact culture match, then the first two
            // letters, then en-US, then the first entry. Example: a setting of "de-AT" with only
            // "de-DE" loaded fails the exact match and matches on the "de" prefix.
            SelectedLanguage = langs.FirstOrDefault(lang => lang.CultureName == Settings.SelectedLanguage);

            if (SelectedLanguage == null && Settings.SelectedLanguage != null && Settings.SelectedLanguage.Length >= 2)
            {
                string langChars = Settings.SelectedLanguage.Substring(0, 2);
                SelectedLanguage = langs.FirstOrDefault(lang => lang.CultureName.StartsWith(langChars.ToLower()));
            }

            if (SelectedLanguage == null)
            {
                SelectedLanguage = langs.FirstOrDefault(lang => lang.BaseLanaugeSet.LanguageCulture == "en-US");

                if (SelectedLanguage == null)
                {
                    SelectedLanguage = langs.First();
                }

                // The fallback choice is written into the in-memory settings only; nothing is
                // saved to disk here.
                Settings.SelectedLanguage = SelectedLanguage.CultureName;
            }
        }

        /// <summary>
        /// A null argument is ignored. The new choice is persisted only if LoadLanguageSets has
        /// already run.
        /// </summary>
        public static void SetSelectedLanguage(FullLanguageSet newlanguage)
        {
            if (newlanguage != null)
            {
                SelectedLanguage = newlanguage;

                if (Settings != null && _LoaderPaths != null)
                {
                    Settings.SelectedLanguage = newlanguage.CultureName;

                    CalXML_Writer.WriteXMLString(_LoaderPaths.LanguagesSettingsPath, Settings);
                }
            }
        }

        /// <summary>
        /// Tries XML deserialization first. If that throws, it reads the root "Strings" element and
        /// turns each attribute into a key/value resource. Returns null only if both attempts fail,
        /// and an empty set if the file does not exist.
        /// </summary>
        private static LanguageXML LoadLanguage(FileInfo file)
        {
            LanguageXML languageXML = new LanguageXML();

            if (file.Exists)
            {
                try
                {
                    languageXML = CalXML_Writer.GetSerializedData<LanguageXML>(file.FullName);
                }
                catch
                {
                    languageXML = new LanguageXML();

                    try
                    {
                        XmlDocument doc = new XmlDocument();

                        doc.Load(file.FullName);

                        var strings = doc.SelectNodes("Strings");

                        foreach (XmlNode node in doc.SelectNodes("Strings"))
                        {
                            foreach (XmlAttribute att in node.Attributes)
                            {
                                TextResource textResource = new TextResource();

                                textResource.Key = att.Name;
                                textResource.Value = att.Value;

                                languageXML.ResourceDict.Add(textResource.Key, textResource);
                            }
                        }
                    }
                    catch
                    {
                        languageXML = null;
                    }
                }
            }

            return languageXML;
        }

        /// <summary>
        /// Returns null when the master file is absent, which makes LoadLanguageSets throw.
        /// </summary>
        private static FullLanguageSet LoadBaseLanguage(FileInfo file)
        {
            if (!file.Exists) { return null; }

            var baseLang = LoadLanguage(file);
            LanguageXML appLang = null;

            if (baseLang != null)
            {
                appLang = LoadLanguage(new FileInfo(System.IO.Path.Combine(file.DirectoryName, "App" + file.Name)));
            }

            return new FullLanguageSet(file, baseLang, appLang);
        }
    }

    /// <summary>
    /// Contains a full language set, combined from the master, base and app local sets
    /// </summary>
    public class FullLanguageSet
    {
        public FileInfo LanguageFile { get; private set; }

        public string Name { get; private set; }
        public string NameWithMissing { get; private set; }
        public string CultureName { get; private set; }
        public LanguageXML BaseLanaugeSet { get; private set; }
        public LanguageXML AppLocalSet { get; private set; }
        public LanguageXML CombinedSet { get; private set; }
        public int MissingEntries { get; private set; }

        /// <summary>
        /// Used for the master language: the combined set is a copy of the base merged with its
        /// overlay, and no missing count is kept.
        /// </summary>
        public FullLanguageSet(FileInfo file, LanguageXML baseSet, LanguageXML appSet)
        {
            this.Name = baseSet.LanuageName;
            this.CultureName = baseSet.LanguageCulture;
            LanguageFile = file;
            BaseLanaugeSet = baseSet;
            AppLocalSet = appSet;
            CombinedSet = baseSet.Copy();
            CombinedSet.MergeValue(appSet);
            this.NameWithMissing = this.Name;
        }

        /// <summary>
        /// The count that MergeValue returns when merging the base over the master copy becomes
        /// MissingEntries. Merging the overlay afterwards does not change that count. Example: a
        /// count of 3 for "Deutsch" gives a NameWithMissing of "Deutsch - 3 missing entires".
        /// </summary>
        public FullLanguageSet(FileInfo file, LanguageXML masterSet, LanguageXML baseSet, LanguageXML appSet)
        {
            this.Name = baseSet.LanuageName;
            this.CultureName = baseSet.LanguageCulture;
            LanguageFile = file;
            BaseLanaugeSet = baseSet;
            AppLocalSet = appSet;
            CombinedSet = masterSet.Copy();
            MissingEntries = CombinedSet.MergeValue(baseSet);
            CombinedSet.MergeValue(appSet);

            if (MissingEntries == 0)
            {
                NameWithMissing = Name;
            }
            else
            {
                NameWithMissing = string.Format("{0} - {1} missing entires", Name, MissingEntries);
            }
        }

        /// <summary>
        /// Writes the base set back to its own file, and the overlay to the "App"-prefixed file in
        /// the same folder only when an overlay set exists.
        /// </summary>
        public void Save()
        {
            FileInfo app = new FileInfo(System.IO.Path.Combine(LanguageFile.DirectoryName, "App" + LanguageFile.Name));

            CalXML_Writer.WriteXMLString(LanguageFile.FullName, BaseLanaugeSet);

            if (AppLocalSet != null)
            {
                CalXML_Writer.WriteXMLString(app.FullName, AppLocalSet);
            }
        }
    }

    /// <summary>
    /// Serializable class for language settings
    /// </summary>
    [XmlRoot("LanguageSettings")]
    public class LanguagesSettingXML
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public LanguagesSettingXML() { }

        /// <summary>
        /// Used when no settings file exists.
        /// </summary>
        [XmlAttribute]
        public string BaseLanguage = "English.ccfx";

        /// <summary>
        /// Replaced by the current culture name when no settings file exists.
        /// </summary>
        [XmlAttribute]
        public string SelectedLanguage = "en";
    }
}
