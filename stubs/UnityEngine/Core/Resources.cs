// Stand-in for Unity's Resources and TextAsset (UnityEngine): Resources.Load reads <Engine.ResourcesFolder>/<path>.<any
// extension>: a TextAsset (text and bytes) for any file, a Texture2D/Sprite for an image file; nothing else is
// written (GameObject prefabs, shaders...), so those load as null. Loaded assets are kept, as Unity keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Loaded.TryGetValue((path, systemTypeInstance), out Object done) && done) return done;
            string folder = Engine.ResourcesFolder;
            if (folder == null) return null;
            string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path) && !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            Object asset = file == null ? null : FromFile(file, systemTypeInstance);
            if (asset != null) s_Loaded[(path, systemTypeInstance)] = asset;
            return asset;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Engine.ResourcesFolder == null ? null : Path.Combine(Engine.ResourcesFolder, path);
            if (dir == null || !Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.GetRelativePath(Engine.ResourcesFolder, Path.ChangeExtension(f, null)).Replace('\\', '/'), systemTypeInstance))
                .Where(o => o != null).ToArray();
        }

        static bool IsImage(string file) => new[] { ".png", ".jpg", ".jpeg" }.Contains(Path.GetExtension(file).ToLowerInvariant());

        static Object FromFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            if (IsImage(file) && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite) || type == typeof(Object)))
            {
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(bytes);
                if (type != typeof(Sprite)) return tex;
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = name;
                return s;
            }
            if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(name, bytes);
            return null;
        }
    }
}
