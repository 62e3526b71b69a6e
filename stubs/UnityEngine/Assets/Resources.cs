// Stand-in for UnityEngine.Resources (Unity engine): loads from the Resources/ folder beside the executable: ScriptableObjects from JSON, textures from PNG/JPG, render textures from their size in JSON, TextAssets from text files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();
        private static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".md" };
        private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = (path, systemTypeInstance);
            lock (s_Loaded)
            {
                if (s_Loaded.TryGetValue(key, out var cached) && cached) return cached;
                var asset = LoadAsset(path, systemTypeInstance);
                if (asset != null) s_Loaded[key] = asset;
                return asset;
            }
        }

        private static Object LoadAsset(string path, Type type)
        {
            string basePath = BasePath(path.Replace('\\', '/'));
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = Find(basePath, new[] { ".json", ".asset" });
                if (file == null) return null;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileNameWithoutExtension(path);
                return so;
            }
            if (typeof(RenderTexture).IsAssignableFrom(type))
            {
                string file = Find(basePath, new[] { ".json", ".renderTexture" });
                if (file == null) return null;
                var size = JsonUtility.FromJson<RenderTextureAsset>(File.ReadAllText(file));
                return new RenderTexture(size.width, size.height, size.depth) { name = Path.GetFileNameWithoutExtension(path) };
            }
            if (typeof(Texture2D).IsAssignableFrom(type) || typeof(Sprite).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type))
            {
                // A missing or undecodable image still yields a texture (or sprite) here, where
                // Unity's Load returns null.
                var texture = LoadTexture(basePath, path);
                if (typeof(Sprite).IsAssignableFrom(type))
                    return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                return texture;
            }
            if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
            {
                string file = Find(basePath, s_TextExtensions);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
                if (type == typeof(Object))
                {
                    string image = Find(basePath, s_ImageExtensions);
                    if (image != null) return LoadTexture(basePath, path);
                }
            }
            return null;
        }

        // A folder named by IXVONO_RESOURCES, where set, overrides single assets of Resources/ (tests point the client at their own server).
        private static string BasePath(string relative)
        {
            string overlay = Environment.GetEnvironmentVariable("IXVONO_RESOURCES");
            if (!string.IsNullOrEmpty(overlay))
            {
                string candidate = Path.Combine(overlay, relative);
                if (Find(candidate, new[] { ".json", ".asset" }) != null || Find(candidate, s_TextExtensions) != null || Find(candidate, s_ImageExtensions) != null)
                    return candidate;
            }
            return Path.Combine(Root, relative);
        }

        // Missing art is a blank white placeholder.
        private static Texture2D LoadTexture(string basePath, string path)
        {
            var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(path) };
            string file = Find(basePath, s_ImageExtensions);
            if (file == null || !texture.LoadImage(File.ReadAllBytes(file)))
                texture.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
            return texture;
        }

        private static string Find(string basePath, string[] extensions)
        {
            if (File.Exists(basePath)) return basePath;
            foreach (var ext in extensions)
                if (File.Exists(basePath + ext)) return basePath + ext;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var result = new List<T>();
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return result.ToArray();
            var seen = new HashSet<string>();
            foreach (var file in Directory.GetFiles(dir))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (!seen.Add(name)) continue;
                if (Load(Path.Combine(path, name), typeof(T)) is T asset) result.Add(asset);
            }
            return result.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // This only drops the cache entries, so the next Load reads the file again. Unity
            // instead unloads the asset's data.
            lock (s_Loaded)
                foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(s_Loaded))
                    if (ReferenceEquals(pair.Value, assetToUnload)) s_Loaded.Remove(pair.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The load cache is left untouched, so assets from Load stay alive, unlike Unity,
            // which unloads assets no longer referenced.
            GC.Collect();
            return new AsyncOperation(true);
        }

        [Serializable]
        private struct RenderTextureAsset
        {
            public int width;
            public int height;
            public int depth;
        }
    }
}
