// Stand-in for UnityEngine.Resources (Unity engine): assets read from the Resources folder beside the binaries.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExts = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".yaml", "" };
        static readonly string[] ImageExts = { ".png", ".jpg", ".jpeg" };
        static readonly string[] AudioExts = { ".wav", ".ogg", ".mp3" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        static string FindFile(string path, string[] exts)
        {
            string basePath = Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
            foreach (string ext in exts)
                if (File.Exists(basePath + ext)) return basePath + ext;
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        // The same asset object comes back for the same path and type until it is unloaded, as in Unity.
        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            // A data asset is one object per path, whatever type the caller asks it as (a subclass asset too).
            bool data = typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject);
            string key = (data ? "asset" : type.FullName) + "|" + path;
            Object cached;
            if (cache.TryGetValue(key, out cached) && cached) return type.IsInstanceOfType(cached) ? cached : null;
            Object asset = Read(path, type);
            if (asset) cache[key] = asset;
            return asset;
        }

        static Object Read(string path, Type type)
        {
            string name = Path.GetFileName(path);
            string file;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
                return (file = FindFile(path, new[] { ".json" })) == null ? null : JsonFields.LoadAsset(type, File.ReadAllText(file), name);
            if (type.IsAssignableFrom(typeof(TextAsset)) && (file = FindFile(path, TextExts)) != null)
                return new TextAsset(name, File.ReadAllBytes(file));
            if ((type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)) && (file = FindFile(path, ImageExts)) != null)
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                tex.name = name;
                if (type != typeof(Sprite)) return tex;
                // Any image loads as a whole-texture sprite with a centred pivot and 100 pixels
                // per unit, whereas Unity gives a sprite only for a texture imported as one, with
                // its import settings.
                Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = name;
                return s;
            }
            if (type.IsAssignableFrom(typeof(AudioClip)) && FindFile(path, AudioExts) != null)
                return AudioClip.Create(name, 0, 1, 44100, false);
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // Loads at once on the calling thread, so the request is done before it is returned,
            // unlike Unity, which loads in the background over later frames.
            ResourceRequest req = new ResourceRequest();
            req.loaded = Load(path, type);
            req.done = true;
            return req;
        }

        // Every asset of the type in the folder and its subfolders (prefabs do not exist, so GameObjects give none).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string dir = Path.Combine(Root, path.TrimStart('/'));
            if (!Directory.Exists(dir)) return found.ToArray();
            List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            HashSet<string> seen = new HashSet<string>();
            foreach (string file in files)
            {
                string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                string ext = Path.GetExtension(rel);
                string asset = Array.IndexOf(TextExts, ext) >= 0 || Array.IndexOf(ImageExts, ext) >= 0 || Array.IndexOf(AudioExts, ext) >= 0
                    ? rel.Substring(0, rel.Length - ext.Length) : rel;
                if (!seen.Add(asset)) continue;
                T t = Load(asset, typeof(T)) as T;
                if (t) found.Add(t);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Engine.Find(typeof(T), true)) found.Add((T)o);
            return found.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component)
                throw new ArgumentException("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components");
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(pair.Value, assetToUnload)) cache.Remove(pair.Key);
        }

        // Cached data files are dropped (the next Load reads them again); script data assets stay, as they are referenced.
        public static AsyncOperation UnloadUnusedAssets()
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
                if (!(pair.Value is ScriptableObject)) cache.Remove(pair.Key);
            // The operation is already done on return, whereas Unity's completes over later
            // frames.
            AsyncOperation op = new AsyncOperation();
            op.done = true;
            return op;
        }

        internal static void Reset() { cache.Clear(); }
    }
}
