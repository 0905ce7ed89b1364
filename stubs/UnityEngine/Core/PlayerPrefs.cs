// Stand-in for Unity's PlayerPrefs: kept in a JSON file under Application.persistentDataPath,
// written on every change so the values survive a restart.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

    public static class PlayerPrefs {
        static Dictionary<string, JsonElement> s_values;
        static string s_path;

        static Dictionary<string, JsonElement> Values {
            get {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_values == null || s_path != path) {
                    s_path = path;
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }

        static void Set(string key, object value) {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() {
            File.WriteAllText(s_path ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0) {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f) {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "") {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }
}
