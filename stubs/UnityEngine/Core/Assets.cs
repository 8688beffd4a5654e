// Stand-in for Unity's UnityEngine.Resources, TextAsset, AssetBundle and its requests (the engine can't be had here).
// Resources.Load reads under Engine.DataPath: a TextAsset from a file of any extension, any other type from
// "<path>.json" through JsonUtility.FromJsonOverwrite. The game's art is not here, so an asset bundle is only a file
// on disk (it may be empty) and each asset loaded from it is a fresh blank one of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (loaded.TryGetValue(path, out var known) && known != null && systemTypeInstance.IsInstanceOfType(known)) return known;
            var full = Path.Combine(Engine.DataPath, path);
            var dir = Path.GetDirectoryName(full);
            var file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            Object asset;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var found = Directory.GetFiles(dir, file + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == file);
                if (found == null) return null;
                asset = new TextAsset(File.ReadAllBytes(found));
            }
            else
            {
                if (!File.Exists(full + ".json")) return null;
                bool so = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance);
                asset = so ? ScriptableObject.Make(systemTypeInstance) : (Object)Activator.CreateInstance(systemTypeInstance, true);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(full + ".json"), asset);
                if (so) Engine.Wake(asset);
            }
            asset.name = file;
            loaded[path] = asset;
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) loaded.Remove(key);
        }

        /// <summary>
        /// Nothing is unloaded, and the operation is already finished when it is returned; Unity
        /// frees the assets that nothing refers to, over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        internal static void Reset()
        {
            foreach (var asset in loaded.Values) Object.DestroyImmediate(asset);
            loaded.Clear();
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) => data = Encoding.UTF8.GetBytes(text ?? "");
        internal TextAsset(byte[] bytes) => data = bytes;

        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            // Any existing file opens as a bundle, even an empty one; Unity logs an error and
            // gives null for a file that is not an asset bundle.
            if (File.Exists(path)) return new AssetBundle { name = Path.GetFileName(path) };
            Debug.LogError($"Unable to open archive file: {path}");
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));

        /// <summary>
        /// Always empty, where Unity lists the paths of the bundle's assets.
        /// </summary>
        public string[] GetAllAssetNames() => new string[0];

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>
        /// Any name, even one the bundle lacks, gives an asset here, where Unity gives null; only
        /// an abstract type gives null.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            var asset = Blank(type, Path.GetFileNameWithoutExtension(name));
            if (asset != null) assets.Add(asset);
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(LoadAssetWithSubAssets(name, type));

        public Object[] LoadAssetWithSubAssets(string name) => LoadAssetWithSubAssets(name, typeof(Object));
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// Only the main asset is returned, never sub-assets such as the sprites inside a texture.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            var asset = LoadAsset(name, type);
            return asset == null ? new Object[0] : new[] { asset };
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) => LoadAssetAsync(name);
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => LoadAssetAsync<T>(name);
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type) => LoadAssetAsync(name, type);

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in assets) Object.DestroyImmediate(asset);
            }
            assets.Clear();
            destroyed = true;
        }

        private static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject)) return Engine.Prefab(name);
            if (type.IsAbstract) return null;
            if (typeof(Component).IsAssignableFrom(type)) return Engine.Prefab(name).AddComponent(type);
            var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type)
                : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? (Object)Activator.CreateInstance(type, true) : (Object)RuntimeHelpers.GetUninitializedObject(type);
            asset.name = name;
            return asset;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        private readonly Object[] all;

        internal AssetBundleRequest(Object[] assets)
        {
            all = assets;
            isDone = true;
        }

        public Object asset => all.Length > 0 ? all[0] : null;
        public Object[] allAssets => all;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            isDone = true;
        }

        public AssetBundle assetBundle { get; }
    }
}
