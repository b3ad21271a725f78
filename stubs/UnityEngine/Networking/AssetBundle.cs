// Stand-in for Unity's AssetBundle (UnityEngine): holds the downloaded bytes and a name. The asset names are read
// when the bytes are a zip (its entry names) or plain text (one name a line); scene paths are the names ending in
// ".unity". An asset loaded from it is a blank placeholder of the asked type (a TextAsset holds the zip entry's bytes).
// As in Unity, a second bundle of a name already loaded is not made (null, with an error logged).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        byte[] m_Bytes;
        string[] m_Names = new string[0];

        AssetBundle() { }

        public bool isStreamedSceneAssetBundle => m_Names.Length > 0 && m_Names.All(n => n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase));

        internal static string NameFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            string path = url.Split('?', '#')[0].TrimEnd('/');
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        internal static AssetBundle Make(string name, byte[] bytes)
        {
            s_Loaded.RemoveAll(b => !b);
            if (s_Loaded.Any(b => b.name == name))
            {
                Debug.LogError("The AssetBundle '" + name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { name = name, m_Bytes = bytes ?? new byte[0] };
            bundle.m_Names = ReadNames(bundle.m_Bytes);
            s_Loaded.Add(bundle);
            return bundle;
        }

        static bool IsZip(byte[] b) => b.Length > 4 && b[0] == 'P' && b[1] == 'K';

        static string[] ReadNames(byte[] bytes)
        {
            try
            {
                if (IsZip(bytes))
                    using (var zip = new ZipArchive(new MemoryStream(bytes)))
                        return zip.Entries.Where(e => e.Name.Length > 0).Select(e => e.FullName).ToArray();
                string text = new UTF8Encoding(false, true).GetString(bytes);
                if (text.Any(c => char.IsControl(c) && c != '\n' && c != '\r' && c != '\t')) return new string[0];
                return text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            }
            catch (Exception) { return new string[0]; }
        }

        string Match(string name)
        {
            if (m_Names.Length == 0) return name;
            return m_Names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileName(n), name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string name) => Match(name) != null && m_Names.Length > 0;
        public string[] GetAllAssetNames() => m_Names.Where(n => !n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).Select(n => n.ToLowerInvariant()).ToArray();
        public string[] GetAllScenePaths() => m_Names.Where(n => n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            ThrowIfDestroyed();
            string entry = Match(name);
            return entry == null ? null : Placeholder(entry, type);
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest();
            Object asset = LoadAsset(name, type);
            Engine.Post(() => { r.asset = asset; r.Complete(); });
            return r;
        }

        Object Placeholder(string entry, Type type)
        {
            string shortName = Path.GetFileNameWithoutExtension(entry);
            if (type == typeof(Object)) type = typeof(TextAsset);
            if (type == typeof(TextAsset)) return new TextAsset(shortName, EntryBytes(entry));
            if (type == typeof(GameObject)) return new GameObject(shortName, false);
            if (type == typeof(Sprite))
            {
                var tex = new Texture2D(2, 2) { name = shortName };
                tex.LoadImage(EntryBytes(entry));
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = shortName;
                return s;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var tex = new Texture2D(2, 2) { name = shortName };
                tex.LoadImage(EntryBytes(entry));
                return tex;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(shortName, false);
                return go.AddComponent(type);
            }
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var o = (Object)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type));
            o.name = shortName;
            return o;
        }

        byte[] EntryBytes(string entry)
        {
            if (!IsZip(m_Bytes)) return new byte[0];
            using (var zip = new ZipArchive(new MemoryStream(m_Bytes)))
            {
                ZipArchiveEntry e = zip.GetEntry(entry);
                if (e == null) return new byte[0];
                using (var s = e.Open()) using (var ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); }
            }
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => Make("memory-" + Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(binary ?? new byte[0])).Substring(0, 12), binary);
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => LoadFromMemoryAsync(binary, 0);
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) => Async(() => LoadFromMemory(binary, crc));

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Make(Path.GetFileName(path), File.ReadAllBytes(path));
        }

        static AssetBundleCreateRequest Async(Func<AssetBundle> make)
        {
            var r = new AssetBundleCreateRequest();
            Engine.Post(() => { r.assetBundle = make(); r.Complete(); });
            return r;
        }

        internal static void ResetAll() => s_Loaded.Clear();
    }
}
