// Stand-in for Unity's Time, Debug, Application, SystemInfo, PlayerPrefs, Resources and the inspector attributes.
// PlayerPrefs and the device id are kept as JSON in the folder named by the UNITY_PREFS_DIR setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static double last = -1, unscaled;
        public static float timeScale = 1f;
        public static float maximumDeltaTime = 0.3333333f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaled;
        public static float realtimeSinceStartup => (float)EngineLoop.RealSeconds;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            double now = EngineLoop.RealSeconds;
            double dt = last < 0 ? 0 : Math.Min(now - last, maximumDeltaTime);
            last = now;
            unscaled += dt;
            deltaTime = (float)dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.RaiseLog(text, type == LogType.Exception ? Environment.StackTrace : "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        /// <summary>
        /// These draw nothing in this stub; Unity shows the line in the Scene view for one frame or
        /// for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);

        static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
        public static string version => Setting("UNITY_APP_VERSION", "1.0.0");
        public static string identifier => Setting("UNITY_APP_ID", "com.example.dicegame");
        /// <summary>
        /// This stub's loop does not read it, so frame pace comes only from the host's RunFrame
        /// calls. Unity aims its frame rate at this value.
        /// </summary>
        public static int targetFrameRate = -1;
        public static string persistentDataPath => PlayerPrefs.Folder;
        /// <summary>
        /// Only logs the URL in this stub; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void Quit() => EngineLoop.Quit();
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var file = Path.Combine(PlayerPrefs.Folder, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
        /// <summary>
        /// A fixed text in this stub; Unity returns the model of the device the player runs on.
        /// </summary>
        public static string deviceModel => "Linux host";
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string loadedFrom;
        /// <summary>The folder named by UNITY_PREFS_DIR (default: ./prefs); a new value is read on next use.</summary>
        public static string Folder
        {
            get
            {
                var dir = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PREFS_DIR") ?? "prefs");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        static string FilePath => Path.Combine(Folder, "playerprefs.json");
        static Dictionary<string, object> Data
        {
            get
            {
                if (data == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    data = new Dictionary<string, object>();
                    if (File.Exists(loadedFrom))
                        foreach (var p in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(loadedFrom)).Properties())
                            data[p.Name] = p.Value.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)(int)p.Value : (string)p.Value;
                }
                return data;
            }
        }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { Data.Remove(key); Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        /// <summary>
        /// SetString and SetInt, like DeleteKey and DeleteAll, rewrite playerprefs.json at once
        /// through Save. Unity keeps changes in memory until Save is called or the application
        /// quits.
        /// </summary>
        public static void SetString(string key, string value) { Data[key] = value; Save(); }
        public static void SetInt(string key, int value) { Data[key] = value; Save(); }
        public static void Save()
        {
            lock (Data) File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Data, Newtonsoft.Json.Formatting.Indented));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>The Resources folder: the one copied beside the program.</summary>
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            var dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta")) : null;
            if (type.IsAssignableFrom(typeof(TextAsset)) && file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            // Art is not shipped: a sprite loads as a blank placeholder of its name.
            return type == typeof(Sprite) ? new Sprite { name = Path.GetFileName(path) } : null;
        }
        /// <summary>
        /// Empty in this stub; Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine
{
    // Assets: the art is not shipped, so these are blank placeholders carrying a name.
    public partial class Sprite : Object { }
    public partial class AudioClip : Object { public float length; }
}
