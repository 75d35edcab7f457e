// Stand-in for UnityEngine's Resources: assets read from Assets/Resources/<path>.<ext> (a .mat file is a blank material) and the prefabs registered with Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] textExtensions = { ".xml", ".json", ".txt", ".bytes", ".csv" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audioExtensions = { ".ogg", ".wav", ".mp3" };
        // Unity hands out the same object for each load of an asset.
        static readonly Dictionary<(string file, Type kind), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // Every asset of the type in the folder and its subfolders (or the asset at the path).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Locate(Path.Combine(Root(), path.Trim('/')));
            if (folder == null)
                return Load<T>(path) is T single ? new[] { single } : new T[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => FromFile(f, typeof(T)) as T).Where(a => a != null).ToArray();
        }

        // Also inactive objects, prefabs and loaded assets, as in Unity.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Host.AllObjects().Concat(loaded.Values).OfType<T>().Where(o => o != null).Distinct().ToArray();
        }

        /// <summary>
        /// This reports done at once and frees nothing, while Unity's UnloadUnusedAssets really
        /// unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in loaded.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToArray())
                loaded.Remove(key);
        }

        static string Root()
        {
            return Path.Combine(Application.dataPath, "Resources");
        }

        static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Host.FindPrefab(path) ?? Host.FindPrefab(Path.GetFileName(path));
                if (prefab != null)
                    return type.IsInstanceOfType(prefab) ? prefab : prefab.GetComponent(type);
            }
            string dir = Locate(Path.GetDirectoryName(Path.Combine(Root(), path)));
            if (dir == null)
                return null;
            string name = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase) && !file.EndsWith(".meta"))
                {
                    Object asset = FromFile(file, type);
                    if (asset != null)
                        return asset;
                }
            return null;
        }

        static Object FromFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Type kind = textExtensions.Contains(ext) ? typeof(TextAsset)
                : imageExtensions.Contains(ext) ? (typeof(Sprite) == type ? typeof(Sprite) : typeof(Texture2D))
                : audioExtensions.Contains(ext) ? typeof(AudioClip) : ext == ".mat" ? typeof(Material) : null;
            if (kind == null || !type.IsAssignableFrom(kind))
                return null;
            Object asset;
            if (loaded.TryGetValue((file, kind), out asset) && asset != null)
                return asset;
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            if (kind == typeof(TextAsset))
                asset = new TextAsset(bytes);
            else if (kind == typeof(AudioClip))
                asset = DownloadHandlerAudioClip.Blank(name, bytes);
            else if (kind == typeof(Material))
                asset = new Material((Shader)null);
            else
            {
                Texture2D tex = DownloadHandlerTexture.Decode(name, bytes);
                if (tex == null)
                    return null;
                asset = kind == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            asset.name = name;
            loaded[(file, kind)] = asset;
            return asset;
        }

        // Resources paths ignore case, as in Unity; the disk's may not.
        static string Locate(string path)
        {
            if (Directory.Exists(path))
                return path;
            string root = Root();
            if (!Directory.Exists(root) || !Path.GetFullPath(path).StartsWith(Path.GetFullPath(root)))
                return null;
            string found = root;
            foreach (string part in Path.GetRelativePath(root, path).Split('/', '\\').Where(p => p.Length > 0 && p != "."))
            {
                found = Directory.GetDirectories(found).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return null;
            }
            return found;
        }
    }
}
