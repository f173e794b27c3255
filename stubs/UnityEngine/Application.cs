// A stand-in of Unity's application, settings, resources and device facts for this project, not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer
    }

    public enum SystemLanguage
    {
        English, French, German, Spanish, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        private static string dataPath;
        /// <summary>
        /// Unity's Application.platform is read-only and reports the real player; here it defaults
        /// to Android and can be set.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string unityVersion => "stand-in";

        // Defaults to <temp>/unity-stand-in/persistent, created when first read.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Path.Combine(Path.GetTempPath(), "unity-stand-in", "persistent");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
            set => dataPath = value;
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string english = CultureInfo.CurrentCulture.EnglishName;
                int paren = english.IndexOf(" (");
                string language = paren < 0 ? english : english.Substring(0, paren);
                return Enum.TryParse(language, out SystemLanguage result) ? result : SystemLanguage.English;
            }
        }

        /// <summary>
        /// This stub only logs the address; Unity asks the system to open it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        internal static void Raise(string condition, LogType type) => logMessageReceived?.Invoke(condition, "", type);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only, so values are lost when the process ends, unlike Unity, which saves
        /// them on disk.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public class TextAsset : Object
    {
        public string text;
        public TextAsset(string text) => this.text = text;
    }

    public static class Resources
    {
        // Reads Resources/<path>.json or .txt beside the running program; null when neither exists.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (string extension in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(folder, path + extension);
                if (File.Exists(file))
                {
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class SystemInfo
    {
        private static string id;
        public static string deviceModel => Environment.MachineName;

        // This machine's name and version, parted by a space; a run or test may set the device's own string.
        public static string operatingSystem { get; set; } = Environment.OSVersion.Platform + " " + Environment.OSVersion.Version;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                    id = machineId.Length > 0
                        ? machineId
                        : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
                }
                return id;
            }
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Exact float comparison here; Unity's Vector2 == counts nearly equal vectors as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        // max is exclusive.
        public static int Range(int min, int max) => random.Next(min, max);
        public static void InitState(int seed) => random = new System.Random(seed);
    }
}
