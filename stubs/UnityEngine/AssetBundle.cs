// Stand-in for Unity's AssetBundle, its load requests, AssetBundleManifest and Caching. An asset
// bundle is a file from the CDN stand-in holding one JSON object:
//   {"assets": {"<assetName>": <string data or null>, ...}}
// A string entry loads as a TextAsset, as a ScriptableObject (the JSON of its fields, with an
// optional "m_Script" naming its class, as in Resources) or as an AssetBundleManifest (JSON
// {"<bundle>": ["<direct dependency>", ...], ...}); art and prefabs (Sprite, Texture2D,
// AudioClip, Material, GameObject...) load as blank placeholders named after the asset. A name
// matches an entry whole or by its file name, with or without extension, ignoring case.
// Asynchronous loads complete on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        internal Dictionary<string, string[]> direct = new Dictionary<string, string[]>();

        /// <summary>Every bundle the named one needs, directly or through another.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> all = new List<string>();
            Queue<string> todo = new Queue<string>(new[] { assetBundleName });
            while (todo.Count > 0)
                if (direct.TryGetValue(todo.Dequeue(), out string[] deps))
                    foreach (string d in deps.Where(d => !all.Contains(d) && d != assetBundleName))
                    {
                        all.Add(d);
                        todo.Enqueue(d);
                    }
            return all.ToArray();
        }
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();
        Dictionary<string, string> assets;

        public static AssetBundle LoadFromFile(string path)
        {
            JObject json = null;
            try
            {
                json = JObject.Parse(File.ReadAllText(path));
            }
            catch (Exception) { }
            if (!(json?["assets"] is JObject entries))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle = new AssetBundle
            {
                name = Path.GetFileName(path),
                assets = entries.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? null
                    : p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)),
            };
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            Engine.Post(() =>
            {
                request.assetBundle = LoadFromFile(path);
                request.Complete();
            });
            return request;
        }

        string Find(string assetName)
        {
            return assets.Keys.FirstOrDefault(k => string.Equals(k, assetName, StringComparison.OrdinalIgnoreCase))
                ?? assets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(k), assetName, StringComparison.OrdinalIgnoreCase));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            string key = Find(name);
            if (key == null)
                return null;
            if (loadedAssets.TryGetValue(key + "|" + type, out Object cached) && cached)
                return cached;
            Object asset = Make(type, Path.GetFileNameWithoutExtension(key), assets[key]);
            if (asset != null)
                loadedAssets[key + "|" + type] = asset;
            return asset;
        }

        static Object Make(Type type, string n, string data)
        {
            if (type == typeof(TextAsset) || type == typeof(Object) && data != null)
                return data == null ? null : new TextAsset(data) { name = n };
            if (type == typeof(AssetBundleManifest))
                return data == null ? null : new AssetBundleManifest { name = n, direct = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(data) };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type script = data != null && data.TrimStart().StartsWith("{") ? Resources.FindType((string)JObject.Parse(data)["m_Script"]) : null;
                ScriptableObject so = ScriptableObject.CreateInstance(script != null && type.IsAssignableFrom(script) ? script : type);
                if (data != null)
                    JsonUtility.FromJsonOverwrite(data, so);
                so.name = n;
                return so;
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(n) { isAsset = true, isPlaceholder = true };
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (type.IsAbstract)
                return null;
            Object blank = (Object)Activator.CreateInstance(type, true);
            blank.name = n;
            return blank;
        }

        /// <summary>Forgets the bundle; with unloadAllLoadedObjects, the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in loadedAssets.Values)
                    if (asset)
                        Engine.DestroyNow(asset);
            loadedAssets.Clear();
            destroyed = true;
        }
    }
}
