// Stand-in for the Unity engine's PlayerPrefs (UnityEngine.dll): values kept in a JSON file, as a device keeps them.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Int { get; set; }
            public Dictionary<string, float> Float { get; set; }
            public Dictionary<string, string> String { get; set; }
        }

        static string s_Path = "PlayerPrefs.json";
        static Store s_Store;

        // Stand-in only: the file the values are kept in (read on first use, written on every change).
        public static string FilePath { get { return s_Path; } set { s_Path = value; s_Store = null; } }

        static Store Data
        {
            get
            {
                if (s_Store == null)
                {
                    s_Store = File.Exists(s_Path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_Path)) : null;
                    if (s_Store == null) s_Store = new Store();
                    if (s_Store.Int == null) s_Store.Int = new Dictionary<string, int>();
                    if (s_Store.Float == null) s_Store.Float = new Dictionary<string, float>();
                    if (s_Store.String == null) s_Store.String = new Dictionary<string, string>();
                }
                return s_Store;
            }
        }

        static void Remove(string key) { Data.Int.Remove(key); Data.Float.Remove(key); Data.String.Remove(key); }

        /// <summary>
        /// Each setter writes the whole file straight away through Save; Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.Int[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.Float[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.String[key] = value ?? ""; Save(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { int v; return Data.Int.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { float v; return Data.Float.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Data.String.TryGetValue(key, out v) ? v : defaultValue; }
        public static bool HasKey(string key) { return Data.Int.ContainsKey(key) || Data.Float.ContainsKey(key) || Data.String.ContainsKey(key); }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { Data.Int.Clear(); Data.Float.Clear(); Data.String.Clear(); Save(); }

        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_Path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(s_Path, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }
}
