// Stand-in for Unity's UnityEngine.Application, Debug and PlayerPrefs (the engine can't be had here): paths, version
// and language come from the Engine class; Debug writes to the console; PlayerPrefs are kept in
// PlayerPrefs.json under persistentDataPath, written on Save, on pause and on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string version => Engine.Version;
        public static string identifier => Engine.Identifier;
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static string streamingAssetsPath => Engine.StreamingAssetsPath;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// An unrecognised Engine.Language gives English here, where Unity reports
        /// SystemLanguage.Unknown.
        /// </summary>
        public static SystemLanguage systemLanguage
            => Enum.TryParse(Engine.Language, true, out SystemLanguage language) ? language : SystemLanguage.English;

        public static void Quit() => Engine.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        // Each value is kept with its kind ("s:", "f:"); reading it as another kind gives the default.
        private static string Get(string key, string kind) => Values.TryGetValue(key, out var v) && v.StartsWith(kind) ? v.Substring(2) : null;

        public static string GetString(string key, string defaultValue = "") => Get(key, "s:") ?? defaultValue;
        public static void SetString(string key, string value) => Values[key] = "s:" + value;
        public static void SetFloat(string key, float value) => Values[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture);

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        internal static void Reset() => values = null;
    }
}
