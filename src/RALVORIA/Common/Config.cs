/*
 * Holds app-wide settings: the API and websocket base URLs built by Init, and helpers that store
 * JSON-serialized values in Unity PlayerPrefs under keys prefixed "RALVORIA.". PrefHandler adds
 * its own prefix on top of these helpers. Error is a plain error record whose text is localized.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace RALVORIA.Common
{
    public class Config
    {


        public const bool isDevApi = false;
        /// <summary>
        /// Stays empty until Init runs.
        /// </summary>
        public static string apiUrl = "";
        public static string wsUrl = "";

        const string keyPrefix = "RALVORIA.";

        public static void Init(string rootUrl, bool ssl)
        {
            Debug.LogFormat("Config.Init with rootUrl {0} and ssl {1}", rootUrl, ssl);
            apiUrl = "http" + (ssl ? "s://" : "://") + rootUrl;
            wsUrl = "ws" + (ssl ? "s://" : "://") + rootUrl;
        }

        public static bool HasPref(string key)
        {
            return PlayerPrefs.HasKey(keyPrefix + key);
        }

        public static void SetPref(string key, object value)
        {
            Debug.LogFormat("Setting {0}", key);
            // Values are stored as JSON text, so a string is kept with its quotes and should be
            // read back through GetPref. Save writes the change out at once.
            PlayerPrefs.SetString(keyPrefix + key, JsonConvert.SerializeObject(value));
            PlayerPrefs.Save();
        }

        public static T GetPref<T>(string key, T defaultValue = default)
        {
            T value = defaultValue;
            try
            {
                if (PlayerPrefs.HasKey(keyPrefix + key))
                {
                    // A missing key leaves defaultValue in place. So does JSON that fails to parse
                    // as T, which also logs a warning.
                    value = JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(keyPrefix + key));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            return value;
        }

        public static void RemovePref(string key)
        {
            // Deleting and saving a key that does not exist is harmless.
            PlayerPrefs.DeleteKey(keyPrefix + key);
            PlayerPrefs.Save();
        }
    }


    /// <summary>
    /// Prefixes stack, so the stored key is "RALVORIA." + prefix + key.
    /// </summary>
    public class PrefHandler
    {
        public string prefix;

        public PrefHandler(string prefix)
        {
            this.prefix = prefix;
        }

        public bool Has(string key)
        {
            return Config.HasPref(this.prefix + key);
        }

        public void Set(string key, object value)
        {
            Config.SetPref(this.prefix + key, value);
        }

        public T GetPref<T>(string key, T defaultValue)
        {
            return Config.GetPref<T>(this.prefix + key, defaultValue);
        }
    }

    public class Error
    {
        /// <summary>
        /// -1 and "unknown-error" stay unless a parsed response or a factory sets them; locally
        /// made errors use code 100 and "local-error".
        /// </summary>
        public int code = -1;
        public string detail = "unknown-error";
        public string message;
        public string meta;

        public static Error CreateLocalError(string message)
        {
            return new Error() { code = 100, detail = "local-error", message = message };
        }

        public static Error CreateUnknownError()
        {
            return CreateLocalError(Localize.Get("Unknown Error"));
        }

        public static Error CreateNotImplementedError()
        {
            return CreateLocalError(Localize.Get("Not Implemented"));
        }

        public override string ToString()
        {
            // A null message is localized as an empty string.
            return Localize.Get(message ?? "", new object[] { });
        }
    }
}
