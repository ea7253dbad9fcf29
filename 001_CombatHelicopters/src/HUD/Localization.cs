/*
 * Loads per-language string tables from an asset bundle in StreamingAssets and serves localized
 * text by code. LoadAllAsync runs as a Unity coroutine and parses each text file of a
 * LocalizationAsset as XML. Entries are merged into a dictionary keyed by the file-name part
 * before the first dot, so several files can feed one language. SetLanguage then picks the current
 * dictionary and raises OnLocalizationChanged. Every lookup goes through GetString, which falls
 * back to the english entry and records each requested code so LogAllUnusedCodes can report codes
 * never asked for.
 */
namespace CombatHelicopters.HUD
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Beebyte.Obfuscator;
    using JetBrains.Annotations;
    using UnityEngine;

    [SkipRename]
    public static class Localization
    {
        public const string BundleName = "content3";

        /// <summary>
        /// Maps a language code to that language's code-to-text dictionary. It is shared by every
        /// load, so a second LoadAllAsync adds to the existing dictionaries, and each repeated code
        /// logs an error instead of replacing the text.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Languages =
            new Dictionary<string, Dictionary<string, string>>();

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Holds each tag that reached GetString after its initialization checks, once per tag; it
        /// is a list, so every lookup scans it linearly.
        /// </summary>
        private static readonly List<string> UsedCodes = new List<string>();

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public static event Action OnLocalizationChanged = () => { };

        /// <summary>
        /// Stays null until SetLanguage succeeds; until then GetString returns "#NONE#" and Exists
        /// returns false.
        /// </summary>
        private static Dictionary<string, string> _currentDict;

        public static string CurrentLanguage { get; private set; }

        /// <summary>
        /// Default fallback language.
        /// </summary>
        public static string DefaultEnglish { get => "english"; }

        /// <summary>
        /// Must be driven as a coroutine, for example with StartCoroutine. A missing bundle file
        /// throws before the first yield. Yielding a WaitForEndOfFrame after each file spreads the
        /// parsing over several frames.
        /// </summary>
        public static IEnumerator LoadAllAsync() {
            var bundlePath = Application.streamingAssetsPath + $"/{BundleName}";
            if (!File.Exists(bundlePath)) {
                throw new FileNotFoundException("Localization bundle file not found.", bundlePath);
            }
            Debug.Log($"Loading localization bundle from {bundlePath}");

            var bundleAsync = AssetBundle.LoadFromFileAsync(bundlePath);
            yield return bundleAsync;

            if (bundleAsync == null || bundleAsync.assetBundle == null) {
                throw new InvalidOperationException($"Failed to load asset bundle at {bundlePath}");
            }

            var localizationAsset = bundleAsync.assetBundle.LoadAssetAsync<LocalizationAsset>("LocalizationCollection");
            yield return localizationAsset;
            if (localizationAsset.asset == null) {
                throw new InvalidOperationException($"Failed to load localization asset from loaded localization bundle.");
            }
            var asset = localizationAsset.asset as LocalizationAsset;
            // Base files load before mission files, and a code's first text wins, so a mission
            // file cannot override a base entry with the same code; the clash is only logged.
            foreach (var baseFile in asset.BaseFiles)
            {
                LoadDictionaryFromText(baseFile.name, baseFile.text);
                yield return new WaitForEndOfFrame();
            }
            foreach (var missionFile in asset.MissionFiles)
            {
                LoadDictionaryFromText(missionFile.name, missionFile.text);
                yield return new WaitForEndOfFrame();
            }

            // Finalize
            if (Languages.Count >= 1)
            {
                // If no language was loaded, Initialized keeps whatever value it had before; it is
                // never set back to false here.
                Initialized = true;
            }
        }

        /// <summary>
        /// Parse and other errors are caught and logged here and never reach LoadAllAsync, so one
        /// bad file does not stop the others from loading.
        /// </summary>
        private static void LoadDictionaryFromText([NotNull] string fileName, [NotNull] string contents)
        {
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));
            if (contents == null)
                throw new ArgumentNullException(nameof(contents));

            // Records whether this call added the language, so the catch block removes only a
            // dictionary created here and keeps one that earlier files filled.
            var createdNew = false;
            var langCode = "";
            try
            {
                // Uses the text before the first dot: "english.missions" gives "english", and a
                // name with no dot is used whole.
                langCode = fileName.Split('.')[0];

                // Parsing runs before Languages is touched, so malformed XML leaves every
                // dictionary unchanged.
                var xmlContents = XElement.Parse(contents);
                Dictionary<string, string> dict;
                if (!Languages.ContainsKey(langCode))
                {
                    createdNew = true;
                    dict = new Dictionary<string, string>();
                    Languages.Add(langCode, dict);
                }
                else
                {
                    dict = Languages[langCode];
                }

                // Takes every element at any depth that has non-empty text and a "code"
                // attribute; a grouping element with text but no code is skipped.
                foreach (var entry in from el in xmlContents.Descendants()
                         select el
                         into el
                         select new { el, code = (string) el.Attribute("code") }
                         into coded
                         where coded.code != null && coded.el.Value != ""
                         select coded)
                {
                    // el.Value joins the text of all nested elements, so a coded element that
                    // contains other coded elements stores their combined text.
                    if(!dict.ContainsKey(entry.code)) dict.Add(entry.code, entry.el.Value);
                    else Debug.LogErrorFormat("Localization error: can't add code '{0}' to {1}, it already exists", entry.code, langCode);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Exception caught at LoadDictionaryFromContents : {e}");
                if (createdNew)
                {
                    Debug.LogWarning(
                        $"Localization: Since fresh dictionary for language {langCode} was created, removing it");
                    Languages.Remove(langCode);
                }
            }
        }

        /// <summary>
        /// Returns the tables to their pre-load state; CurrentLanguage and UsedCodes keep their
        /// values.
        /// </summary>
        private static void ClearLanguages()
        {
            Languages.Clear();
            _currentDict = null;
            Initialized = false;
        }

        /// <summary>
        /// An unknown code falls back to "english"; if that is missing too, nothing changes and no
        /// event fires. Every successful call raises the event, even when the language is already
        /// current.
        /// </summary>
        public static void SetLanguage([NotNull] string code)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));

            if (Languages.TryGetValue(code, out var langdict))
            {
                CurrentLanguage = code;
                _currentDict = langdict;
                OnLocalizationChanged();
            }
            else
            {
                Debug.LogError($"NO LOCALIZATION LANGUAGE {code}!, setting to english (default)");
                if (Languages.TryGetValue("english", out langdict))
                {
                    CurrentLanguage = "english";
                    _currentDict = langdict;
                    OnLocalizationChanged();
                }
                else
                {
                    Debug.LogError("NO DEFAULT LOCALIZATION LANGUAGE (english)!");
                }
            }
        }

        [NotNull]
        public static string GetFromLanguage([NotNull] string language, [NotNull] string code, [CanBeNull] string fallback = null)
        {
            if(language == null) throw new ArgumentNullException(nameof(language));

            // The indexer throws KeyNotFoundException for a language that was never loaded.
            var dict = Languages[language];
            return GetString(dict, code, fallback);
        }

        [NotNull]
        public static string GetFormat([NotNull] string code, [CanBeNull] params object[] args)
        {
            // The translated text supplies the placeholders, so args must cover every index it
            // uses or string.Format throws FormatException.
            return string.Format(GetString(_currentDict, code), args);
        }

        [NotNull]
        public static string Get([NotNull] string code, [CanBeNull] string fallback = null)
        {
            return GetString(_currentDict, code, fallback);
        }

        [NotNull]
        public static string GetWithFallback([NotNull] string code, [CanBeNull] string fallbackCode)
        {
            // fallbackCode is looked up in the current dictionary only when code is absent, and
            // its text skips the "\n" conversion.
            return GetString(_currentDict, code, null, fallbackCode);
        }

        [NotNull]
        public static string GetWithFallbackText([NotNull] string code, [CanBeNull] string fallbackText)
        {
            return GetString(_currentDict, code, fallbackText);
        }

        /// <summary>
        /// Unlike the getters, this does not record the code as used and does not consult english.
        /// </summary>
        public static bool Exists([NotNull] string code)
        {
            if(code == null) throw new ArgumentNullException(nameof(code));

            if(!Initialized || _currentDict == null) return false;
            return _currentDict.ContainsKey(code);
        }

        [NotNull]
        private static string GetString([NotNull] IReadOnlyDictionary<string,string> dict, [NotNull] string tag,
            [CanBeNull] string fallback = null, [CanBeNull] string fallbackTag = null) {
            // Lookup order: the tag's own non-empty text with literal "\n" turned into CRLF; an
            // empty text gives the english text; then fallbackTag's text; then the caller's
            // fallback; then the english text, or "tr_err" if english lacks the tag. Example:
            // current language lacks "menu.play" and english has "Play"; with fallback null this
            // returns "Play", and with fallback "Start" it returns "Start".
            if (!Initialized || dict == null) return "#NONE#";
            if (tag == null) {
                Debug.LogError("Localization received 'null' tag.");
                return "_ERR#NULL_";
            }

            const string fallbackErr = "tr_err";
            var fallbackStr = fallbackErr;

            // The english text is looked up on every call, even when it is not used, and its "\n"
            // sequences are left unconverted.
            if (Languages.ContainsKey("english") && Languages["english"].ContainsKey(tag)) {
                fallbackStr = Languages["english"][tag];
                LocalizationHelper.AdjustInvalidCharacter(ref fallbackStr);
            }

            // Runs after the null-tag check but before the lookup, so tags missing from the
            // current dictionary are recorded too.
            if (UsedCodes.Exists(t => t == tag) == false) {
                UsedCodes.Add(tag);
            }

            string localized;

            if (dict.TryGetValue(tag, out var localizedVal)) {
                localized = string.IsNullOrEmpty(localizedVal)
                    ? fallbackStr
                    : localizedVal.Replace("\\n", "\r\n");
            } else if (fallbackTag != null && dict.TryGetValue(fallbackTag, out localizedVal)) {
                localized = localizedVal;
            } else if (fallback != null) {
                localized = fallback;
            } else {
                localized = fallbackStr;
            }

            // Applies to whichever branch produced the text, the caller's fallback included.
            LocalizationHelper.AdjustInvalidCharacter(ref localized);
            return localized;
        }


        public static List<string> GetAvailableLanguages()
        {
            return Languages.Keys.ToList();
        }

        public static List<string> GetAvailableCodes([NotNull] string language)
        {
            if(language == null) throw new ArgumentNullException(nameof(language));

            // Throws KeyNotFoundException for a language that was never loaded.
            return Languages[language].Keys.ToList();
        }



        /// <summary>
        /// Lists codes of the current language that were never passed to GetString since startup;
        /// SetLanguage must have succeeded first, because _currentDict is enumerated directly.
        /// </summary>
        public static void LogAllUnusedCodes()
        {
            Debug.Log($"Unused codes in {CurrentLanguage} localization dictionary:");
            var sb = new StringBuilder();
            foreach (var code in _currentDict.Keys)
            {
                if (UsedCodes.Exists(t => t == code) == false)
                    sb.AppendLine(code);
            }
            Debug.Log(sb.ToString());
        }


        /// <summary>
        /// Logs codes in lang1 that lang2 lacks; the direction matters. Example: english {a, b, c}
        /// against french {a, c} logs only b.
        /// </summary>
        public static void LogUniquesFromAgainst([NotNull] string lang1, [NotNull] string lang2)
        {
            if(lang1 == null) throw new ArgumentNullException(nameof(lang1));
            if(lang2 == null) throw new ArgumentNullException(nameof(lang2));

            if (!Languages.ContainsKey(lang1))
            {
                Debug.Log($"Localization language '{lang1}' is not known");
                return;
            }

            if (!Languages.ContainsKey(lang2))
            {
                Debug.Log($"Localization language '{lang2}' is not known");
                return;
            }

            var keys1 = Languages[lang1].Keys.ToList();
            var keys2 = Languages[lang2].Keys.ToList();

            keys1.RemoveAll((c) => keys2.Exists((c2) => c2 == c));

            var sb = new StringBuilder();
            keys1.ForEach(c => sb.AppendLine(c));

            Debug.Log($"Unique keys of {lang1} against {lang2} = {sb}");
        }
    }

    /// <summary>
    /// Every lookup result passes through here, swapping three specific characters for plain Latin
    /// letters.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Returns an adjusted copy and leaves the caller's variable untouched.
        /// </summary>
        public static string AdjustInvalidCharacter(string s)
        {
            string result = s;
            AdjustInvalidCharacter(ref result);
            return result;
        }

        public static void AdjustInvalidCharacter([NotNull] ref string str) {
            if(str == null) throw new ArgumentNullException(nameof(str));

            str = str.Replace('М', 'M');
            str = str.Replace("ł", "l");
            str = str.Replace("Ł", "L");
        }
    }
}
