// Stand-in for Unity's SceneManager: a scene is a name and its root objects. Loading one gives an
// empty scene plus the root objects that Engine.SceneTable lists for it; single loads destroy the
// other scenes' objects (not those kept with DontDestroyOnLoad). Async loads finish on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal class SceneData
    {
        public string name;
        public int handle;
        public bool isLoaded;
    }

    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name { get { return data?.name; } }
        public int handle { get { return data?.handle ?? 0; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.data == b.data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.data != b.data;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.data == data;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            List<string> names = Engine.SceneTable.Keys.ToList();
            // Here a path is always built under Assets/Scenes from the table's key order; Unity
            // returns the path that scene really has in the build settings.
            return buildIndex >= 0 && buildIndex < names.Count ? "Assets/Scenes/" + names[buildIndex] + ".unity" : "";
        }
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();
        static SceneData active;
        static int nextHandle;

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            active = null;
        }

        internal static Scene CreateSceneData(string name)
        {
            return new Scene(new SceneData { name = name, handle = ++nextHandle, isLoaded = true });
        }

        public static int sceneCount { get { return scenes.Count; } }

        public static int sceneCountInBuildSettings { get { return Engine.SceneTable.Count; } }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index]);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scenes.Contains(scene.data))
                return false;
            active = scene.data;
            Engine.ActiveSceneForNewObjects = scene;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(scenes.FirstOrDefault(s => s.name == name));
        }

        /// <summary>Makes a loaded scene at once: used by LoadScene and by the Player for the first scene.</summary>
        public static Scene LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any name gets a new scene here. Unity logs an error and loads nothing for a scene
            // that is not in the build settings, and it completes even this synchronous load only
            // on the next frame, not during the call.
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in scenes.ToList())
                    Unload(s);
            }
            SceneData data = CreateSceneData(sceneName).data;
            scenes.Add(data);
            Scene scene = new Scene(data);
            if (active == null || mode == LoadSceneMode.Single)
            {
                active = data;
                Engine.ActiveSceneForNewObjects = scene;
            }
            Engine.Populate(scene);
            Time.LevelLoaded();
            return scene;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => LoadScene(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !scenes.Contains(scene.data))
                return null;
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene.data)));
            return op;
        }

        static void Unload(SceneData s)
        {
            Scene scene = new Scene(s);
            foreach (GameObject go in Engine.RootsOf(scene).ToList())
                Engine.DestroyNow(go);
            scenes.Remove(s);
            s.isLoaded = false;
            if (active == s)
            {
                active = scenes.FirstOrDefault();
                Engine.ActiveSceneForNewObjects = new Scene(active);
            }
        }

        /// <summary>Finishes the async loads and unloads asked for before this frame.</summary>
        internal static void ProcessPending()
        {
            foreach (var p in pending.ToList())
            {
                pending.Remove(p);
                p.Value();
                p.Key.Complete();
            }
        }
    }
}
