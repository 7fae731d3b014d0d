// Stand-in for Unity's Resources, reading the folder Engine.ResourcesRoot (src/Resources copied
// beside the program). Text files load as TextAsset; a ".asset" file is a ScriptableObject kept as
// JSON whose "m_Script" names its class (a reference to another asset as its Resources path). Art is missing: a sprite, texture, material, clip or mixer
// loads as a blank placeholder, and a prefab as a blank GameObject asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text)
        {
            data = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.FillSerializedFields(so);
            foreach (string message in new[] { "Awake", "OnEnable" })
                type.GetMethod(message, Engine.AnyInstance, null, Type.EmptyTypes, null)?.Invoke(so, null);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Resources path -> what the prefab holds under its blank root (from the Player: prefabs are engine content).</summary>
        public static readonly Dictionary<string, Action<GameObject>> PrefabContent = new Dictionary<string, Action<GameObject>>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

        static string Root
        {
            get { return Engine.ResourcesRoot ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>A new start has loaded nothing yet.</summary>
        internal static void Forget()
        {
            loaded.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, null);
        }

        public static Object Load(string path, Type type)
        {
            if (path == null)
                return null;
            string key = path + "|" + type;
            if (loaded.TryGetValue(key, out Object cached) && cached)
                return cached;
            // Unity returns null when no asset exists at the path; here a path with no .asset or
            // text file still gets a blank from Blank unless the type rules it out.
            Object result = LoadFile(Path.Combine(Root, path + ".asset"), type) ?? LoadText(path, type) ?? Blank(path, type);
            if (result != null)
                loaded[key] = result;
            return result;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
                return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f))
                .Select(rel => Path.ChangeExtension(rel, null).Replace('\\', '/'))
                .Distinct()
                .Select(p => Load(p, typeof(T)) as T)
                .Where(o => o != null)
                .ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unity unloads unreferenced assets over later frames; this operation is already
            // complete and unloads nothing, and the loaded cache keeps everything it holds.
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static Object LoadFile(string file, Type type)
        {
            if (!File.Exists(file))
                return null;
            JObject json = JObject.Parse(File.ReadAllText(file));
            Type scriptType = FindType((string)json["m_Script"]) ?? type;
            if (scriptType == null || !typeof(ScriptableObject).IsAssignableFrom(scriptType) || (type != null && !type.IsAssignableFrom(scriptType)))
                return null;
            ScriptableObject so = ScriptableObject.CreateInstance(scriptType);
            JsonUtility.FromJsonOverwrite(json.ToString(), so);
            // a reference to another asset (a prefab) is written as its Resources path
            foreach (var f in scriptType.GetFields(Engine.AnyInstance).Where(f => typeof(Object).IsAssignableFrom(f.FieldType) && json[f.Name]?.Type == JTokenType.String))
                f.SetValue(so, Load((string)json[f.Name], f.FieldType));
            so.name = Path.GetFileNameWithoutExtension(file);
            return so;
        }

        static Object LoadText(string path, Type type)
        {
            if (type != null && type != typeof(TextAsset) && type != typeof(Object))
                return null;
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file))
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        /// <summary>A blank placeholder for missing art, or a blank prefab asset.</summary>
        static Object Blank(string path, Type type)
        {
            string n = Path.GetFileName(path);
            if (type == null)
            {
                string folder = path.Split('/')[0];
                // Unity's untyped Load returns whatever asset the path holds; with no type, this
                // stub picks the placeholder's type from the path's first folder, so Textures/x
                // gives a Texture2D and any unlisted folder a GameObject.
                type = folder == "Textures" ? typeof(Texture2D) : folder == "Materials" ? typeof(Material)
                    : folder == "Sprites" ? typeof(Sprite) : typeof(GameObject);
            }
            if (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(n);
                go.isAsset = true;
                go.isPlaceholder = true;
                if (PrefabContent.TryGetValue(path, out Action<GameObject> content))
                    content(go);
                return type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
            }
            Object blank = (Object)Activator.CreateInstance(type, true);
            blank.name = n;
            return blank;
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                    return t;
            }
            return null;
        }
    }
}
