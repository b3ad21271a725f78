// Stand-in for Unity's PlayerPrefs (UnityEngine): a key/value store kept in memory and written as JSON to
// <persistentDataPath>/PlayerPrefs.json (loaded on first use, written on each Set/Delete and on Save). Values are
// typed as in Unity: GetFloat of an int key gives the default.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class PlayerPrefsException : System.Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> s_Values;
        static readonly object s_Lock = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_Values == null)
                    s_Values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JToken>()
                        : new Dictionary<string, JToken>();
                return s_Values;
            }
        }

        static void Set(string key, JToken value) { lock (s_Lock) { Values[key] = value; Save(); } }

        static JToken Get(string key) { lock (s_Lock) return Values.TryGetValue(key, out JToken v) ? v : null; }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue(value));
        public static void SetString(string key, string value) => Set(key, new JValue(value));

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            JToken v = Get(key);
            return v != null && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            JToken v = Get(key);
            return v != null && v.Type == JTokenType.Float ? v.Value<float>() : defaultValue;
        }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            JToken v = Get(key);
            return v != null && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;
        }

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }

        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
            }
        }

        // Engine.Reset: an empty store in memory (the file stays until the next write). Engine.SetRoot: read the
        // file under the new root on next use.
        internal static void ClearMemory() { lock (s_Lock) s_Values = new Dictionary<string, JToken>(); }
        internal static void ResetMemory() { lock (s_Lock) s_Values = null; }
    }
}
