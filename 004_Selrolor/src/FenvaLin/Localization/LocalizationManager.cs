/*
 * Holds the id-to-text table for the current language and rebuilds it from one of three
 * spreadsheet sources: a file on disk, the downloaded spreadsheet data, or a minimal spreadsheet
 * bundled in Resources for use before downloads are available. LoadLocalLanguages and
 * LoadLanguages each build the table once, the latter only after the downloaded spreadsheets are
 * in. ChangeLanguage rebuilds the table and raises OnLanguageChanged so LocalizedBase components
 * refresh. Lookups fall back to the key itself.
 */
using System;

namespace FenvaLin.Localization
{
    using System.Collections.Generic;
    using System.Linq;

    using FileManagement;

    using FenvaLin.Localization.Enums;
    using FenvaLin.ResourcesManagement;

    using UnityEngine;

    public class LocalizationManager : Singleton<LocalizationManager>
    {
        /// <summary>
        /// Set from the device language on first load; its enum name also names the spreadsheet
        /// column that is read.
        /// </summary>
        [SerializeField]
        private Language currentLanguage;

        [SerializeField]
        private bool languagesLoaded;

        [SerializeField]
        private bool localLanguagesLoaded;

        /// <summary>
        /// Maps a row's id to its text in the current language; replaced by a new dictionary on
        /// every rebuild.
        /// </summary>
        private Dictionary<string, string> translations = new Dictionary<string, string>();
        private const string LOCALIZATION_SPREADSHEET_NAME = "fenvalin2016_localization";
        private const string MINIMAL_LOCALIZATION_SPREADSHEET_NAME = "fenvalin2016_minimal_localization";

        public Language CurrentLanguage
        {
            get
            {
                return this.currentLanguage;
            }
        }

        public string CurrentLanguageAsString
        {
            get
            {
                return this.currentLanguage.ToString();
            }
        }

        public event LanguageChange OnLanguageChanged;

        private void OnEnable()
        {
            // Registers the singleton instance as the clan text translator; OnDisable removes the
            // same handler.
            ClansLocalizer.onTranslationNeeded += Singleton<LocalizationManager>.Instance.GetLocalizationForClan;
        }

        private void OnDisable()
        {
            ClansLocalizer.onTranslationNeeded -= Singleton<LocalizationManager>.Instance.GetLocalizationForClan;
        }

        private void GetLocalizationForClan(string toTranslate, Action<string> callback)
        {
            // Answers synchronously, passing the key back unchanged when no translation exists.
            var translated = GetLocalizedString(toTranslate);
            callback(translated);
        }

        public void LoadLanguages()
        {
            // Runs once, and only after the downloaded spreadsheets are loaded; after the build,
            // the localization spreadsheet is removed from DownloadedSpreadsheetData.
            if (!this.languagesLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded)
            {
                this.currentLanguage = this.GetDeviceLanguage();
                this.LoadLanguageSpreadsheet(this.LoadAvailableLanguageData());
                this.languagesLoaded = true;
                DownloadedSpreadsheetData.RemoveSpreadsheet(LOCALIZATION_SPREADSHEET_NAME);
            }
        }

        public void LoadLocalLanguages()
        {
            if (!this.localLanguagesLoaded)
            {
                // The flag is set before loading, so this runs only once even if loading throws.
                this.localLanguagesLoaded = true;
                this.currentLanguage = this.GetDeviceLanguage();
                this.LoadLanguageSpreadsheet(this.LoadAvailableLanguageData());
            }

        }

        public string GetLocalizedString(string key)
        {
            // A missing key logs a warning and returns the key itself, so untranslated UI shows
            // the id rather than nothing.
            if (this.translations.ContainsKey(key))
            {
                return this.translations[key];
            }
            Helpers.AssertWarning(false, "[LocalizationManager] Translations dont contains key: " + key + ", translations count: " + translations.Count);
            return key;
        }

        public void ChangeLanguage(Language newLanguage, bool force = false)
        {
            // Does nothing when the language is unchanged, unless force is set; the event fires
            // after the new table is in place.
            if (this.currentLanguage != newLanguage || force)
            {
                translations.Clear();
                this.currentLanguage = newLanguage;
                LoadLanguageSpreadsheet(LoadAvailableLanguageData());
                if (this.OnLanguageChanged != null)
                {
                    this.OnLanguageChanged();
                }
            }
        }

        private List<object> LoadAvailableLanguageData()
        {
            // Source order is a file on disk named after the spreadsheet and decoded as UTF-16,
            // then the downloaded spreadsheet; only when downloads aren't loaded is the bundled
            // minimal spreadsheet used.
            if(DownloadedSpreadsheetData.SpreadsheetsLoaded)
            {
                if(FileManager.Instance.FileExists(LOCALIZATION_SPREADSHEET_NAME))
                {
                    byte[] fileContent = FileManager.Instance.LoadFile(LOCALIZATION_SPREADSHEET_NAME);
                    string json = System.Text.Encoding.Unicode.GetString(fileContent);
                    return Helpers.JSONUtility.DeserializeMany(json).ToList();
                }

                return DownloadedSpreadsheetData.LoadSpreadsheet(LOCALIZATION_SPREADSHEET_NAME);
            }
            return LoadSpreadsheetFromResourcesDirectory("Localization/" + MINIMAL_LOCALIZATION_SPREADSHEET_NAME);
        }

        private List<object> LoadSpreadsheetFromResourcesDirectory(string path)
        {
            // Expects a TextAsset holding UTF-16 JSON at the given Resources path.
            TextAsset textAsset = Resources.Load(path) as TextAsset;
            string fileContent = System.Text.Encoding.Unicode.GetString(textAsset.bytes);
            return Helpers.JSONUtility.DeserializeMany(fileContent).ToList();
        }

        private Language GetDeviceLanguage()
        {
            // Uses the uppercased enum name of the system language, so SystemLanguage.German gives
            // "GERMAN" and then Language.GERMAN.
            return ParseLanguage(Application.systemLanguage.ToString().ToUpper());
        }

        private void UpdateLanguage()
        {
            Language deviceLanguage = this.GetDeviceLanguage();
            if (deviceLanguage != Language.UNDEFINED)
            {
                // Forced, so the table is rebuilt even if the device language is already current.
                this.ChangeLanguage(deviceLanguage, true);
            }
        }

        private void LoadLanguageSpreadsheet(List<object> localizationsSpreadsheet)
        {
            // Each row must be a dictionary with an "id" entry and a column named like the
            // language, for example "FRENCH"; a duplicate id makes Add throw.
            this.translations = new Dictionary<string, string>();
            for (int i = 0; i < localizationsSpreadsheet.Count; i++)
            {
                Dictionary<string, object> entry = localizationsSpreadsheet[i] as Dictionary<string, object>;
                this.translations.Add(entry["id"].ToString(), entry[this.CurrentLanguage.ToString()].ToString());
            }
        }

        public delegate void LanguageChange();

        private Language ParseLanguage(string language)
        {
            Language result = Language.UNDEFINED;
            switch (language)
            {
                // Any language not listed, such as "JAPANESE", falls to the default and is treated
                // as English.
                case "ENGLISH": default:
                    result = Language.ENGLISH;
                    break;
                case "FRENCH":
                    result = Language.FRENCH;
                    break;
                case "DANISH":
                    result = Language.DANISH;
                    break;
                case "GERMAN":
                    result = Language.GERMAN;
                    break;
                case "NORWEGIAN":
                    result = Language.NORWEGIAN;
                    break;
                case "ITALIAN":
                    result = Language.ITALIAN;
                    break;
                case "POLISH":
                    result = Language.POLISH;
                    break;
                case "PORTUGUESE":
                    result = Language.PORTUGUESE;
                    break;
                case "SPANISH":
                    result = Language.SPANISH;
                    break;
                case "DUTCH":
                    result = Language.DUTCH;
                    break;
            }
            return result;
        }
    }
}
