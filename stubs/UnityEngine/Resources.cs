// Stand-in for the Unity engine's Resources and TextAsset (UnityEngine.dll): registered prefabs, placeholders, text files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Text assets are read from a Resources folder beside the program, and a leading UTF-8
    /// byte-order mark is dropped from text. Loads are cached per path and kind and are remade once
    /// the cached object is destroyed.
    /// </summary>
    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text
        {
            get
            {
                int bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, bom, m_Bytes.Length - bom);
            }
        }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Type[]> s_Prefabs = new Dictionary<string, Type[]>();
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".xml", "" };

        // Stand-in only: Load(path) returns a prefab (a template GameObject) carrying these components, fields filled.
        public static void RegisterPrefab(string path, params Type[] components)
        {
            s_Prefabs[path] = components;
            s_Loaded.Remove(path + "|prefab");
        }

        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || (type == null || type == typeof(Object)) && !s_Prefabs.ContainsKey(path) && TextFile(path) != null)
                return Cached(path + "|text", () => { string f = TextFile(path); return f == null ? null : new TextAsset(File.ReadAllBytes(f)); });
            // An unregistered path still yields an empty template, whereas Unity's Load returns
            // null for a path with no asset.
            if (type == null || type.IsAssignableFrom(typeof(GameObject)))
                return Cached(path + "|prefab", () => EngineLoop.MakeTemplate(Path.GetFileName(path), s_Prefabs.ContainsKey(path) ? s_Prefabs[path] : new Type[0]));
            if (typeof(Component).IsAssignableFrom(type))
                return s_Prefabs.ContainsKey(path) ? ((GameObject)Load(path, typeof(GameObject))).GetComponent(type) : null;
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            return Cached(path + "|" + type.FullName, () =>   // missing art is a blank asset
            {
                Object asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                return asset;
            });
        }

        static Object Cached(string key, Func<Object> make)
        {
            Object o;
            if (!s_Loaded.TryGetValue(key, out o) || !o) s_Loaded[key] = o = make();
            return o;
        }

        static string TextFile(string path)
        {
            foreach (string ext in s_TextExtensions)
            {
                string f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        internal static void Clear() { s_Prefabs.Clear(); s_Loaded.Clear(); }
    }
}
