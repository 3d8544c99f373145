// Stand-in for UnityEngine.PlayerPrefs (Unity engine): small key/value store kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values = new Dictionary<string, object>();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload()
        {
            s_values = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                foreach (var pair in stored)
                {
                    s_values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
                }
            }
        }

        public static void SetString(string key, string value) => s_values[key] = value ?? string.Empty;

        public static void SetInt(string key, int value) => s_values[key] = value;

        public static void SetFloat(string key, float value) => s_values[key] = value;

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue)
        {
            return s_values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            return s_values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        /// <summary>
        /// This stub has no GetFloat overload with a default value, unlike Unity; a missing or
        /// non-float key gives 0.
        /// </summary>
        public static float GetFloat(string key)
        {
            return s_values.TryGetValue(key, out var value) && value is float f ? f : 0f;
        }

        public static bool HasKey(string key) => s_values.ContainsKey(key);

        public static void DeleteKey(string key) => s_values.Remove(key);

        public static void DeleteAll() => s_values.Clear();

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values, Formatting.Indented));
        }
    }
}
