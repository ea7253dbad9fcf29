/*
 * Keeps every loaded language as a map from code to text and answers lookups from the map chosen
 * by SetLanguage. LoadAll must run first. It reads XML files from a folder under the data path and
 * from its subfolders, using the part of each file name before the first dot as the language, so
 * several files can feed one language. Copies with the .loca extension, made by
 * CreateNewLocaFiles, are read only when the root XML left a language missing. GetString serves
 * every lookup, records each requested code for LogAllUnusedCodes and falls back to English text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System;
using System.IO;
using Beebyte.Obfuscator;

[SkipRename]
public static class Localization
{
    /// <summary>
    /// Starts as an empty delegate so SetLanguage can invoke it when nothing has subscribed.
    /// </summary>
    public static Action OnLocalizationChanged = () => { };
    public static bool Initialized { get; private set; }
    public static string CurrentLanguage { get; private set; }
    public static string DefaultEnglish { get { return "english"; } }

    /// <summary>
    /// Maps a language name to its code-to-text map; names come from file names, so a root
    /// english.xml and a subfolder's english.xml merge into one entry.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Null until SetLanguage succeeds and reset to null by each reload; lookups through it return
    /// #NONE# meanwhile.
    /// </summary>
    private static Dictionary<string, string> CurrentDict = null;

    /// <summary>
    /// Each code passed to GetString since startup, stored once; LoadAll does not clear it.
    /// </summary>
    private static List<string> UsedCodes = new List<string>();


    /// <summary>
    /// Identity selector, so LoadDictionary's loop sees each descendant element unchanged.
    /// </summary>
    static Func<XElement, XElement> atc = el => el;

    public static void LoadAll(string localizationSubfolder, bool onlyXML = false)
    {
        // Drops all languages and the current choice, so SetLanguage must be called again after a
        // reload.
        ClearLanguages();
        try
        {
            var rootInfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(Application.dataPath, localizationSubfolder));
            var xmlFiles = rootInfo.GetFiles("*.xml");// where we load xml files from
            foreach (System.IO.FileInfo f in xmlFiles)
            {
                LoadDictionary(localizationSubfolder, f.Name);
            }

            // Set when a root .loca file supplies a language that no root XML provided; it then
            // enables loading every .loca file in the subfolders, for all languages.
            var isBackupFilesNecessary = false;
            if (!onlyXML)
            {
                var backupFiles = rootInfo.GetFiles("*.loca");
                foreach (System.IO.FileInfo f in backupFiles)
                {
                    var localaName = f.Name.Split('.')[0];
                    // For example, german.loca is skipped when german.xml loaded, but used when
                    // german.xml failed to read or parse and so never added german.
                    if (!Languages.ContainsKey(localaName))
                    {
                        isBackupFilesNecessary = true;

                        Debug.Log("Localization: trying to load backup file: " + f.Name);
                        LoadDictionary(localizationSubfolder, f.Name);
                    }
                }
            }

            // Initialized depends only on the root files; if only subfolders hold files it stays
            // false, and GetString returns #NONE#.
            if (Languages.Count >= 1)
                Initialized = true;

            foreach (var dir in rootInfo.GetDirectories())
            {
                var xmlSubfiles = dir.GetFiles("*.xml");// where we load xml files from
                foreach (FileInfo f in xmlSubfiles)
                {
                    LoadDictionary(System.IO.Path.Combine(localizationSubfolder, dir.Name), f.Name);
                }

                if (!onlyXML && isBackupFilesNecessary)
                {
                    var backupSubfiles = dir.GetFiles("*.loca");
                    var dirPath = System.IO.Path.Combine(localizationSubfolder, dir.Name);
                    foreach (FileInfo f in backupSubfiles)
                    {
                        Debug.Log("Localization: trying to load backup file: " + f.Name);
                        LoadDictionary(dirPath, f.Name);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any I/O failure, such as a missing folder, stops loading at that point but keeps
            // what was already loaded.
            Debug.LogWarning("Exception caught at Localization.LoadAll: " + e.ToString());
        }
    }

    /// <summary>
    /// Merges one file into the language named by its file name and creates that map if needed.
    /// Elements without a code attribute or with empty text are skipped. A code already present
    /// keeps its first value, and an error is logged.
    /// </summary>
    private static void LoadDictionary(string locaFolder, string fileName)
    {
        string attemptedPath = "none";
        bool languageAdded = false;
        string langName = string.Empty;
        try
        {

            langName = fileName.Split('.')[0];
            attemptedPath = Path.Combine(Application.dataPath, Path.Combine(locaFolder, fileName));
            // Reading and parsing happen before the language map is touched, so a file that fails
            // here leaves Languages unchanged.
            XElement xmlLoc = XElement.Parse(File.ReadAllText(attemptedPath));
            Dictionary<string, string> dict;
            if (Languages.ContainsKey(langName))
            {
                dict = Languages[langName];
            }
            else
            {
                languageAdded = true;
                dict = new Dictionary<string, string>();
                Languages.Add(langName, dict);
            }
            var el = xmlLoc.Descendants().Select<XElement, XElement>(atc);
            foreach (XElement code in el)
            {
                string codeName = (string)code.Attribute("code");
                if (codeName == null || code.Value == string.Empty)
                    continue;
                if (!dict.ContainsKey(codeName))
                    dict.Add(codeName, code.Value);// add code only for localizations, which have something in it
                else
                    Debug.LogErrorFormat("Localization error: can't add code '{0}' to {1}, it already exists", codeName, langName);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Exception caught at LoadDictionary '" + attemptedPath + "' : " + e.ToString());

            // Only exceptions raised after the map was created arrive here with languageAdded
            // true; entries already merged into an existing language stay.
            if (languageAdded) // if there is no parse, removing the freshly added language
            {
                Debug.LogWarning("Localization: Since fresh dictionary for language " + langName + " was created, removing it");
                Languages.Remove(langName);
            }
        }
    }

    private static void ClearLanguages()
    {
        Languages.Clear();
        CurrentDict = null;
        Initialized = false;
    }

    /// <summary>
    /// An unknown code logs an error and keeps the previous language and map; a known code switches
    /// both and then fires OnLocalizationChanged.
    /// </summary>
    public static void SetLanguage(string code)
    {
        Dictionary<string, string> dict;
        if (Languages.TryGetValue(code, out dict))
        {
            CurrentLanguage = code;
            CurrentDict = dict;
            OnLocalizationChanged();
        }
        else
            Debug.LogError("NO LOCALIZATION LANGUAGE " + code + "!");
    }

    /// <summary>
    /// Searches for all .xml files in folder, copies them, and creates new .loca files with the same name
    /// not for mobile!
    /// </summary>
    public static void CreateNewLocaFiles()
    {
        // Always works on the fixed Localization folder, whatever subfolder LoadAll was given.
        // Each existing .loca file is deleted first because File.Copy without an overwrite flag
        // throws when the target exists.
        var locaFolder = "Localization";
        var rootFolder = System.IO.Path.Combine(Application.dataPath, locaFolder);
        var rootInfo = new System.IO.DirectoryInfo(rootFolder);

        var xmlFiles = rootInfo.GetFiles("*.xml");// where we load xml files from
        foreach (System.IO.FileInfo f in xmlFiles)
        {
            string keyFilename = f.Name.Split('.')[0] + ".loca";
            string destMapInfoFile = System.IO.Path.Combine(Application.dataPath, System.IO.Path.Combine(locaFolder, keyFilename));
            if (File.Exists(destMapInfoFile))
                File.Delete(destMapInfoFile);
            Debug.LogWarning("Localization: creating .loca file for '" + f.Name + "' in " + keyFilename);
            string srcMapInfoFile = System.IO.Path.Combine(Application.dataPath, System.IO.Path.Combine(locaFolder, f.Name));
            File.Copy(srcMapInfoFile, destMapInfoFile);
        }

        foreach (var dir in rootInfo.GetDirectories())
        {
            var xmlSubfiles = dir.GetFiles("*.xml");
            var dirPath = System.IO.Path.Combine(locaFolder, dir.Name);
            foreach (FileInfo f in xmlSubfiles)
            {
                // Here the name is cut at the last dot, so menu.ui.xml becomes menu.ui.loca, while
                // the root loop cuts at the first dot.
                string keyFilename = f.Name.Substring(0, f.Name.LastIndexOf('.')) + ".loca";
                string destMapInfoFile = System.IO.Path.Combine(Application.dataPath, System.IO.Path.Combine(dirPath, keyFilename));
                if (File.Exists(destMapInfoFile))
                    File.Delete(destMapInfoFile);
                Debug.LogWarning("Localization: creating .loca file for '" + f.Name + "' in " + keyFilename);
                string srcMapInfoFile = System.IO.Path.Combine(Application.dataPath, System.IO.Path.Combine(dirPath, f.Name));
                File.Copy(srcMapInfoFile, destMapInfoFile);
            }
        }
    }

    /// <summary>
    /// Looks up a named language instead of the current one; an unknown name throws
    /// KeyNotFoundException from the indexer.
    /// </summary>
    public static string GetFromLanguage(string language, string code, string fallback = null)
    {
        return GetString(Languages[language], code, fallback);
    }

    public static string Get(string code, string fallback = null)
    {
        return GetString(CurrentDict, code, fallback);
    }

    /// <summary>
    /// fallbackCode is a second code, tried in the current language when code is missing.
    /// </summary>
    public static string GetWithFallback(string code, string fallbackCode)
    {
        return GetString(CurrentDict, code, null, fallbackCode);
    }

    public static string GetWithFallbackText(string code, string fallbackText)
    {
        return GetString(CurrentDict, code, fallbackText);
    }

    /// <summary>
    /// Unlike the Get methods, this does not record the code as used.
    /// </summary>
    public static bool Exists(string code)
    {
        if (!Initialized || CurrentDict == null)
            return false;

        return CurrentDict.ContainsKey(code);
    }

    /// <summary>
    /// Checks in this order: no load or no map gives #NONE#, a null tag gives _ERR#NULL_, then tag
    /// in dict, then fallbackTag in dict, then the fallback text, then the English text. English
    /// text is tr_err when no english language exists or it lacks the tag. Example: German lacks
    /// menu_play, no fallbacks are given, and English has Play, so the result is Play.
    /// </summary>
    static string GetString(Dictionary<string, string> dict, string tag, string fallback = null, string fallbackTag = null)
    {
        if (!Initialized || dict == null)
            return "#NONE#";

        if (tag == null)
        {
            Debug.LogError("Localization recieved 'null' tag");
            return "_ERR#NULL_";
        }

        string englishText = "tr_err";
        if (Languages.ContainsKey(DefaultEnglish) && Languages[DefaultEnglish].ContainsKey(tag))
            englishText = Languages[DefaultEnglish][tag];

        // Records the tag once for LogAllUnusedCodes, whether or not the lookup finds it.
        if (!UsedCodes.Exists((t) => t == tag))
            UsedCodes.Add(tag);

        string result;
        if (dict.TryGetValue(tag, out result))
        {
            if (result == string.Empty)
            {
                var langKey = Languages.Where((a) => a.Value == dict).FirstOrDefault().Key;
                Debug.LogErrorFormat("Localization [{0}] found empty '{1}'", langKey, tag);
                return englishText;
            }

            // Turns the two characters backslash and n from the XML into a real line break; text
            // found through fallbackTag is returned without this step.
            return result.Replace("\\n", "\r\n");
        }
        else if (fallbackTag != null)
        {
            if (dict.TryGetValue(fallbackTag, out result))
                return result;
        }

        if (fallback == null)
        {
            return englishText;
        }
        else
        {
            return fallback;
        }

    }

    /// <summary>
    /// Names are file-name prefixes before the first dot, such as english.
    /// </summary>
    public static List<string> GetAvailableLanguages()
    {
        return Languages.Keys.ToList();
    }

    public static List<string> GetAvailableCodes(string language)
    {
        return Languages[language].Keys.ToList();
    }

    /// <summary>
    /// Lists the current language's codes never requested through GetString since startup; it reads
    /// CurrentDict, so SetLanguage must have succeeded.
    /// </summary>
    public static void LogAllUnusedCodes()
    {
        Debug.Log("Unused codes in " + CurrentLanguage + " localization dictionary:");
        var sb2 = new System.Text.StringBuilder();
        foreach (var code in CurrentDict.Keys)
        {
            if (UsedCodes.Exists((t) => t == code))
                continue;
            sb2.AppendLine(code);
        }
        Debug.Log(sb2.ToString());
    }

    /// <summary>
    /// Logs codes present in lang1 but absent from lang2; for lang1 {a, b} and lang2 {b} it logs a.
    /// An unknown name logs a message and stops.
    /// </summary>
    public static void LogUniquesFromAgainst(string lang1, string lang2)
    {
        if (!Languages.ContainsKey(lang1))
        {
            Debug.Log("Localization language '" + lang1 + "' is not known");
            return;
        }
        if (!Languages.ContainsKey(lang2))
        {
            Debug.Log("Localization language '" + lang2 + "' is not known");
            return;
        }

        var keys1 = Languages[lang1].Keys.ToList();
        var keys2 = Languages[lang2].Keys.ToList();
        keys1.RemoveAll((c) => keys2.Exists((c2) => c2 == c));
        var sb1 = new System.Text.StringBuilder();
        keys1.ForEach((c) => sb1.AppendLine(c));

        Debug.Log("Unique keys of " + lang1 + " against " + lang2 + " = " + sb1.ToString());
    }
}
