/*
 * Loads a JSON phrase pack for each Language from Resources on first use. It picks the active
 * language from a saved PlayerPrefs value or the settings asset default, then translates keys
 * through the active pack. Every public member except GetPacks and ClearPrefs calls init first, so
 * loading happens lazily and once per process. A language without a pack makes Get use the English
 * pack. A key missing from the chosen pack comes back as the key itself, formatted through
 * string.Format.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

#endregion

public class Localize
{
    public enum Language
    {
        English,
        Persian,
        German,
        French,
        Spanish,
        Turkish,
        Arabic,
        Chinese,
        Japanese
    }

    public class LocalizationSettings
    {
        public Language defaultLanguage;
    }

    private const string languagesDir = "Localization/Packs";
    private const string settingsPath = "Conf/Localization/settings";

    /// <summary>
    /// Holds only languages whose asset was found; init fills it, and GetPacks hands out this same
    /// instance.
    /// </summary>
    private static Dictionary<Language, Dictionary<string, string>> phrasePacks =
        new Dictionary<Language, Dictionary<string, string>>();

    /// <summary>
    /// Get reads this pack. It is null when neither the current language nor English has a pack,
    /// and then Get returns keys unchanged.
    /// </summary>
    private static Dictionary<string, string> currentPack = null;
    private static bool didInit = false;

    private static Language _currentLanguage = Language.English;

    public static Language CurrentLanguage
    {
        get
        {
            init();
            return _currentLanguage;
        }
        set
        {
            init();
            _currentLanguage = value;
            // When the chosen language has no pack, the English pack is used, yet CurrentLanguage
            // still reports the chosen value; the choice is saved so the next init restores it.
            if (phrasePacks.ContainsKey(_currentLanguage))
                currentPack = phrasePacks[_currentLanguage];
            else if (phrasePacks.ContainsKey(Language.English))
                currentPack = phrasePacks[Language.English];
            else currentPack = null;

            PlayerPrefs.SetInt("Localize.language", (int)_currentLanguage);
            PlayerPrefs.Save();
        }
    }


    public class LanguageProperties
    {
        public bool rtl;
    }

    public static LanguageProperties GetProperties()
    {
        init();
        return GetProperties(CurrentLanguage);
    }

    public static LanguageProperties GetProperties(Language language)
    {
        init();
        var properties = new LanguageProperties();
        // Persian and Arabic are right-to-left.
        properties.rtl = language == Language.Persian || language == Language.Arabic;
        return properties;
    }

    /// <summary>
    /// Enum.Parse matches member names case-sensitively, so "Persian" parses but "persian" logs a
    /// warning and yields English; null yields English without a warning.
    /// </summary>
    public static Language Parse(string lang)
    {
        init();
        try
        {
            if (lang != null)
                return (Language)Enum.Parse(typeof(Language), lang);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }

        return Language.English;
    }


    /// <summary>
    /// When the asset is missing or its JSON fails to parse, English is the default, and the
    /// warning below is logged in both cases.
    /// </summary>
    private static LocalizationSettings loadSettings()
    {
        var settingsAsset =
            Resources.Load<TextAsset>(settingsPath);
        if (settingsAsset != null)
        {
            var content = settingsAsset.text;
            try
            {
                return JsonConvert.DeserializeObject<LocalizationSettings>(content);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        Debug.LogWarningFormat("No settings found at path {0}, using default", settingsPath);

        return new LocalizationSettings() { defaultLanguage = Language.English };
    }

    private static void init()
    {
        if (didInit)
            return;

        // Set before loading because the CurrentLanguage setter called at the end calls init
        // again; without this the two would recurse.
        didInit = true;

        var languages = (Language[])Enum.GetValues(typeof(Language));

        phrasePacks.Clear();

        // load all supported languages
        foreach (var language in languages)
        {
            // Path.Combine can produce Localization/Packs\Persian on Windows, while Resources.Load
            // needs Localization/Packs/Persian, hence the replace; languages without an asset get
            // no entry.
            var langAsset =
                Resources.Load<TextAsset>(Path.Combine(languagesDir, language.ToString()).Replace("\\", "/"));
            if (langAsset != null)
            {
                var content = langAsset.text;
                var phrasePack = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                phrasePacks.Add(language, phrasePack);
            }
        }

        // get settings from unity assets
        var settings = loadSettings();

        // A stored value wins over the settings default; an integer outside the enum still casts,
        // gets the English pack and reports as not RTL.
        CurrentLanguage = (Language)PlayerPrefs.GetInt("Localize.language", (int)settings.defaultLanguage);
    }

    /// <summary>
    /// translate and format a key using current language
    /// </summary>
    /// <param name="key">localization key</param>
    /// <param name="args">optional format args</param>
    /// <returns>localized value of key</returns>
    public static string Get(string key, params object[] args)
    {
        init();

        string text;
        // A missing key is returned as is, so keys double as fallback text.
        if (currentPack != null && currentPack.ContainsKey(key))
            text = currentPack[key];
        else
            text = key;

        // Text always passes through string.Format, so literal braces in a phrase must be written
        // as {{ and }}; the phrase "Score: {0}" with argument 5 gives "Score: 5".
        var formattedText = string.Format(text, args);
        return formattedText;
    }

    /// <summary>
    /// translate and format a key using specified language
    /// </summary>
    /// <param name="lang">language to format with</param>
    /// <param name="key">localization key</param>
    /// <param name="args">optional format args</param>
    public static string Get(Language lang, string key, params object[] args)
    {
        init();
        // Unlike the other overload, this one has no English fallback: a language without a pack
        // returns the key.
        var langPack = phrasePacks.ContainsKey(lang) ? phrasePacks[lang] : null;
        string text;
        if (langPack != null && langPack.ContainsKey(key))
            text = langPack[key];
        else
            text = key;

        var formattedText = string.Format(text, args);
        return formattedText;
    }

    /// <summary>
    /// get localized value of a dynamic key, useful for database localization
    /// </summary>
    /// <param name="phraseMap">a dictionary to map localization languages with actual data</param>
    /// <returns>returns existing value of current language using fallbacks, otherwise returns any available value regardless of what the language is.</returns>
    public static string GetDynamic(Dictionary<Language, string> phraseMap)
    {
        init();
        // Lookup order is current language, then English, then whichever entry enumeration yields
        // first; null comes back only for an empty map.
        if (phraseMap.ContainsKey(CurrentLanguage))
            return phraseMap[CurrentLanguage];
        if (phraseMap.ContainsKey(Language.English))
            return phraseMap[Language.English];
        if (phraseMap.Count > 0)
        {
            foreach (var kvp in phraseMap)
                return kvp.Value;
        }

        return null;
    }

    /// <summary>
    /// get all loaded packs
    /// </summary>
    /// <returns>localization packs</returns>
    public static Dictionary<Language, Dictionary<string, string>> GetPacks()
    {
        // Does not call init, so the dictionary stays empty until another member triggers loading.
        return phrasePacks;
    }

    /// <summary>
    /// Removes the saved choice so a later process start uses the settings default; the language
    /// already in memory stays as it is.
    /// </summary>
    public static void ClearPrefs()
    {
        PlayerPrefs.DeleteKey("Localize.language");
        PlayerPrefs.DeleteKey("Localize.preferred");
        PlayerPrefs.Save();
        Debug.Log("Cleared");
    }
}
