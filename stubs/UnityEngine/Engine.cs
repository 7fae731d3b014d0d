// The stand-in's own control surface (Unity has no such class): it plays the engine's part. It
// keeps the live objects and scenes, sends the Unity messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) found by name as Unity does,
// runs coroutines and Invoke, destroys at the end of the frame, gives blank placeholders to
// serialized references that no scene filled, and clones for Instantiate. The Player calls Step
// with real time; a test may call it with a fixed delta.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxPlaceholderDepth = 4;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        static readonly List<InvokeState> invokes = new List<InvokeState>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static int cloning;
        static List<GameObject> populating;
        static readonly HashSet<MonoBehaviour> deserialized = new HashSet<MonoBehaviour>();
        static bool inFrame;

        /// <summary>Scene name -> root objects (name, component types) that a loaded scene holds.</summary>
        public static readonly Dictionary<string, List<KeyValuePair<string, Type[]>>> SceneTable = new Dictionary<string, List<KeyValuePair<string, Type[]>>>();

        /// <summary>"Scene/Object path" -> where the scene places that object (from the Player); others stand at the origin.</summary>
        public static readonly Dictionary<string, Vector3> ScenePositions = new Dictionary<string, Vector3>();

        /// <summary>"DeclaringType.field" -> the subclass of the field's type that its prefab holds there (from the Player).</summary>
        public static readonly Dictionary<string, Type> PrefabFields = new Dictionary<string, Type>();

        /// <summary>"DeclaringType.field" -> the Resources path of the asset that its prefab references there (from the Player).</summary>
        public static readonly Dictionary<string, string> PrefabAssets = new Dictionary<string, string>();

        /// <summary>"DeclaringType.field" -> how many items its prefab holds in that array (from the Player); each is a placeholder named field + index.</summary>
        public static readonly Dictionary<string, int> PrefabArrays = new Dictionary<string, int>();

        /// <summary>"DeclaringType.field" whose placeholder its prefab keeps inside a container of its own, named field + "Group" (from the Player).</summary>
        public static readonly HashSet<string> PrefabWrapped = new HashSet<string>();

        /// <summary>Type -> builds what its prefab holds beyond placeholders (e.g. a list of tabs) on the component before it wakes (from the Player).</summary>
        public static readonly Dictionary<Type, Action<MonoBehaviour>> PrefabBuilders = new Dictionary<Type, Action<MonoBehaviour>>();

        /// <summary>Folder standing for the machine's persistent data path.</summary>
        public static string DataRoot { get; set; }

        /// <summary>Folder that holds Resources; defaults to "Resources" beside the program.</summary>
        public static string ResourcesRoot { get; set; }

        public static bool QuitRequested { get; internal set; }

        internal static Scene DontDestroyScene;
        internal static Scene ActiveSceneForNewObjects;

        static Engine()
        {
            Reset();
        }

        /// <summary>Forgets every object and scene: a fresh engine, as at a new start.</summary>
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            deserialized.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            while (mainThreadQueue.TryDequeue(out _)) { }
            QuitRequested = false;
            Time.Reset();
            SceneManager.Reset();
            DontDestroyScene = SceneManager.CreateSceneData("DontDestroyOnLoad");
            ActiveSceneForNewObjects = SceneManager.GetActiveScene();
            PlayerPrefs.Reload();
            Resources.Forget();
        }

        /// <summary>Runs an action on the frame loop's thread at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            mainThreadQueue.Enqueue(action);
        }

        /// <summary>Creates the scene's root objects from SceneTable.</summary>
        public static List<GameObject> Populate(Scene scene)
        {
            List<GameObject> made = new List<GameObject>();
            if (!SceneTable.TryGetValue(scene.name, out var roots))
                return made;
            Scene previous = ActiveSceneForNewObjects;
            ActiveSceneForNewObjects = scene;
            populating = made;
            try
            {
                cloning++;
                try
                {
                    foreach (var root in roots)
                    {
                        // "Parent/Child": a child of the object made before it under the name Parent
                        int slash = root.Key.LastIndexOf('/');
                        GameObject go = new GameObject(root.Key.Substring(slash + 1));
                        go.isPlaceholder = true;
                        if (slash > 0)
                        {
                            string[] path = root.Key.Substring(0, slash).Split(new[] { '/' }, 2);
                            Transform p = made.Last(m => m.name == path[0]).transform;
                            go.transform.SetParent(path.Length > 1 ? p.Find(path[1]) : p, false);
                        }
                        if (ScenePositions.TryGetValue(scene.name + "/" + root.Key, out Vector3 at))
                            go.transform.localPosition = at;
                        foreach (Type t in root.Value)
                            go.AddComponent(t);
                        made.Add(go);
                    }
                    // every object of the scene is read before the first Awake
                    foreach (MonoBehaviour mb in made.SelectMany(m => m.GetComponents<MonoBehaviour>()).ToList())
                    {
                        Deserialize(mb);
                        deserialized.Add(mb);
                    }
                }
                finally
                {
                    cloning--;
                }
                foreach (GameObject go in made.Where(m => m.transform.parent == null))
                    HierarchyActiveChanged(go, true);
            }
            finally
            {
                ActiveSceneForNewObjects = previous;
                populating = null;
            }
            return made;
        }

        /// <summary>One frame: queued work, Start, Update, coroutines, Invoke, LateUpdate, end of frame, destroys.</summary>
        public static void Step(float deltaTime)
        {
            inFrame = true;
            Time.Advance(deltaTime);
            while (mainThreadQueue.TryDequeue(out Action a))
                Guard(a);
            SceneManager.ProcessPending();

            // No FixedUpdate pass runs in this frame loop, whatever the delta; Unity calls
            // FixedUpdate zero or more times per frame on its fixed timestep, before Update.
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled)
                    CallMessage(mb, "Update");
            RunStarts();
            ResumeCoroutines(false);
            RunInvokes();
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled)
                    CallMessage(mb, "LateUpdate");
            // OnGUI is called exactly once per frame here; Unity calls it once for each GUI event,
            // usually several times a frame (layout and repaint among them).
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled)
                    CallMessage(mb, "OnGUI");
            ResumeCoroutines(true);
            RunDestroys();
            inFrame = false;
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, then destroys everything.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.awoken)
                    CallMessage(mb, "OnApplicationQuit");
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
                DestroyNow(go);
            PlayerPrefs.Save();
        }

        static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToList())
                {
                    if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        any = true;
                        object r = CallMessage(mb, "Start");
                        if (r is IEnumerator routine)
                            StartCoroutine(mb, routine);
                    }
                }
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return objects.Where(g => !g.destroyed && !g.isAsset).ToList();
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in AllGameObjects().Where(g => g.transform.parent == null && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            return AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        internal static IEnumerable<GameObject> RootsOf(Scene scene)
        {
            return AllGameObjects().Where(g => g.transform.parent == null && g.sceneRef == scene);
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (messageCache.TryGetValue((type, name + argCount), out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethod);
                if (found != null)
                    break;
            }
            messageCache[(type, name + argCount)] = found;
            return found;
        }

        /// <summary>Calls a Unity message by name; an exception is logged, as Unity does.</summary>
        internal static object CallMessage(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, args.Length);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (cloning == 0 && mb.gameObject.activeInHierarchy)
                    Wake(mb);
            }
        }

        /// <summary>What Unity reads from the scene or prefab: the serialized fields, and what the Player builds.</summary>
        static void Deserialize(MonoBehaviour mb)
        {
            FillSerializedFields(mb);
            if (PrefabBuilders.TryGetValue(mb.GetType(), out Action<MonoBehaviour> build))
                build(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                if (!deserialized.Remove(mb))
                    Deserialize(mb);
                CallMessage(mb, "Awake");
            }
            if (mb.enabled && !mb.enableSent && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.enableSent = true;
                CallMessage(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.enableSent)
            {
                mb.enableSent = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (GameObject g in go.Descendants(true).ToList())
            {
                if (active && !g.activeInHierarchy)
                    continue;
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active)
                        Wake(mb);
                    else
                    {
                        Sleep(mb);
                        StopAllCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.gameObject != null && mb.gameObject.activeInHierarchy && cloning == 0)
            {
                if (mb.enabled)
                    Wake(mb);
                else
                    Sleep(mb);
            }
        }

        // ---- serialized references: blank placeholders ----

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f))
                        yield return f;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            // An auto-property's backing field is never treated as serialized here, even when
            // marked [field: SerializeField], which Unity does serialize.
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.Name.Contains("k__BackingField"))
                return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && t.GetConstructor(Type.EmptyTypes) != null && t.Namespace != "System";
        }

        static bool IsPrefabName(string n)
        {
            n = n.ToLowerInvariant();
            return n.Contains("prefab") || n.Contains("template");
        }

        /// <summary>
        /// Gives each serialized field what Unity's deserializer would leave there: empty strings,
        /// lists and arrays, new serializable objects, and, for a reference to a UnityEngine.Object
        /// that no scene set, a blank placeholder named after the field. A component's
        /// "mainContainer" is made first and holds the component's other placeholders, as its prefab
        /// would.
        /// </summary>
        internal static void FillSerializedFields(object target)
        {
            GameObject owner = (target as Component)?.gameObject;
            Transform parent = owner?.transform;
            foreach (FieldInfo f in SerializedFields(target.GetType()).OrderBy(f => f.Name.TrimStart('_').ToLowerInvariant() != "maincontainer"))
            {
                Type ft = f.FieldType;
                if (ft.IsArray && f.GetValue(target) == null && PrefabArrays.TryGetValue(f.DeclaringType.Name + "." + f.Name, out int count))
                {
                    Array items = Array.CreateInstance(ft.GetElementType(), count);
                    for (int i = 0; i < count; i++)
                        items.SetValue(MakePlaceholder(ft.GetElementType(), f.Name + i, owner, parent), i);
                    f.SetValue(target, items);
                    continue;
                }
                if (!typeof(Object).IsAssignableFrom(ft))
                {
                    FillPlainField(target, f, 0);
                    // a serializable class's own references (a group of a view's controls) get placeholders too
                    if (IsSerializableClass(ft) && f.GetValue(target) is object inner)
                        foreach (FieldInfo g in SerializedFields(ft).Where(g => typeof(Object).IsAssignableFrom(g.FieldType) && g.GetValue(inner) == null))
                            g.SetValue(inner, MakePlaceholder(g.FieldType, g.Name, owner, parent));
                    continue;
                }
                if (f.GetValue(target) is Object o && !ReferenceEquals(o, null))
                    continue;
                Transform at = parent;
                if (PrefabWrapped.Contains(f.DeclaringType.Name + "." + f.Name) && owner != null)
                    (at = new GameObject(f.Name + "Group").transform).SetParent(parent, false);
                Object made = PrefabAssets.TryGetValue(f.DeclaringType.Name + "." + f.Name, out string asset) ? Resources.Load(asset, ft)
                    : MakePlaceholder(PrefabFields.TryGetValue(f.DeclaringType.Name + "." + f.Name, out Type pt) ? pt : ft, f.Name, owner, at);
                if (made is Component held && ft == typeof(GameObject))
                    made = held.gameObject;
                if (made != null)
                    f.SetValue(target, made);
                if (f.Name.TrimStart('_').ToLowerInvariant() == "maincontainer" && made != null)
                    parent = (made as GameObject)?.transform ?? (made as Component)?.transform ?? parent;
            }
        }

        static void FillPlainField(object target, FieldInfo f, int depth)
        {
            Type ft = f.FieldType;
            if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(ft))
                return;
            if (ft == typeof(string))
                f.SetValue(target, "");
            else if (ft.IsArray)
                f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                f.SetValue(target, Activator.CreateInstance(ft));
            else if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract)
                f.SetValue(target, Activator.CreateInstance(ft));
            else if (IsSerializableClass(ft) && ft != target.GetType() && depth < 3)
            {
                object inner = Activator.CreateInstance(ft, true);
                foreach (FieldInfo g in SerializedFields(ft))
                    FillPlainField(inner, g, depth + 1);
                f.SetValue(target, inner);
            }
        }

        static Object MakePlaceholder(Type type, string fieldName, GameObject owner, Transform parent)
        {
            // A reference to one of the project's own components that the object or one above it
            // holds (a panel's link back to its view) is that component, not a new copy of it.
            // So is one that the scene being loaded holds (a scene wires its objects to each other).
            if (owner != null && typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(Engine).Assembly)
                foreach (GameObject g in owner.GetComponentsInParent<Transform>().Select(t => t.gameObject).Concat(populating ?? new List<GameObject>()))
                    if (g.GetComponentNoAdd(type) is Component found)
                        return found;
            int depth = owner == null ? 0 : owner.placeholderDepth;
            bool asset = IsPrefabName(fieldName);
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || depth >= MaxPlaceholderDepth || owner == null)
                    return null;
                GameObject go = new GameObject(fieldName);
                go.isPlaceholder = true;
                go.placeholderDepth = depth + 1;
                if (asset)
                    go.isAsset = true;
                else
                    go.transform.SetParent(parent, false);
                if (type == typeof(GameObject))
                    return go;
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            if (type.IsAbstract)
                return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = fieldName;
                return so;
            }
            if (type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) == null)
                return null;
            Object blank = (Object)Activator.CreateInstance(type, true);
            blank.name = fieldName;
            return blank;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
                return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            cloning++;
            try
            {
                copy = CloneTree(sourceGo, map);
                copy.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform))
                        CopyFields(src, pair.Value, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Transform st)
                    {
                        Transform dt = (Transform)pair.Value;
                        dt.localPosition = st.localPosition;
                        dt.localRotation = st.localRotation;
                        dt.localScale = st.localScale;
                        if (st is RectTransform sr && dt is RectTransform dr)
                        {
                            dr.anchorMin = sr.anchorMin;
                            dr.anchorMax = sr.anchorMax;
                            dr.pivot = sr.pivot;
                            dr.sizeDelta = sr.sizeDelta;
                        }
                    }
                if (parent != null)
                    copy.transform.SetParent(parent, worldPositionStays);
            }
            finally
            {
                cloning--;
            }
            if (copy.activeInHierarchy)
                HierarchyActiveChanged(copy, true);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst.isPlaceholder = src.isPlaceholder;
            dst.placeholderDepth = src.placeholderDepth;
            dst.tag = src.tag;
            dst.layer = src.layer;
            if (!src.activeSelf)
                dst.SetActive(false);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src.components.Skip(1))
            {
                if (c.destroyed)
                    continue;
                Component nc = dst.AddComponentCore(c.GetType(), false);
                if (c is Behaviour b && nc is Behaviour nb)
                    nb.enabled = b.enabled;
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children.ToList())
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        static readonly HashSet<string> bookkeeping = new HashSet<string> { "awoken", "started", "enableSent" };

        /// <summary>Copies what Unity serializes: the serialized fields of the project's types and the
        /// state of the stand-in's own components, with references inside the copied tree remapped.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || bookkeeping.Contains(f.Name))
                        continue;
                    if (engineType || IsSerialized(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
                return v;
            if (v is Object o)
                return map.TryGetValue(o, out object mapped) ? mapped : v;
            // A delegate in a serialized field is shared with the copy; Unity does not serialize
            // delegates, so its clone holds only what the field's initializer gives.
            if (v is Delegate)
                return v;
            // The copy gets a fresh, empty event; Unity's Instantiate keeps the persistent
            // listeners set up in the Inspector (listeners added with AddListener are not copied
            // there either).
            if (v is Events.UnityEventBase)
                return Activator.CreateInstance(v.GetType());
            if (depth > 4)
                return v;
            Type t = v.GetType();
            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null && t.Namespace != "System")
            {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in t.GetFields(AnyInstance))
                    if (!f.IsStatic && !f.IsInitOnly)
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            // Any other object, such as a Dictionary or a class without [Serializable], is shared
            // with the copy; Unity does not serialize such values, so its clone gets the field's
            // initializer instead.
            return v;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // Every instance field is copied by reference, so a list or array is shared between
            // the asset and its copy; Unity's Instantiate gives the copy its own serialized data.
            for (Type t = original.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsStatic && !f.IsInitOnly && f.Name != "id")
                        f.SetValue(copy, f.GetValue(original));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            if (!inFrame && delay <= 0f)
            {
                // Outside the frame loop (a test's own call) the end of frame is now.
                RunDestroys();
            }
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (var p in due)
            {
                pendingDestroy.Remove(p);
                if (p.Key)
                    DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.Skip(1).Reverse().ToList())
                    DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else if (obj != null)
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed)
                return;
            if (c is MonoBehaviour mb)
            {
                Sleep(mb);
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.awoken)
                    CallMessage(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- coroutines ----

        internal class CoroutineState
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public string methodName;
            public object wait;
            public float resumeAt;
            public bool endOfFrame;
            public bool done;
            public Coroutine handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return null;
            CoroutineState s = new CoroutineState { owner = owner };
            s.stack.Push(routine);
            s.handle = new Coroutine(s);
            coroutines.Add(s);
            Advance(s);
            return s.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c != null)
                Finish(c.state);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (CoroutineState s in coroutines.Where(s => ReferenceEquals(s.owner, owner) && s.methodName == methodName).ToList())
                Finish(s);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (CoroutineState s in coroutines.Where(s => ReferenceEquals(s.owner, owner)).ToList())
                Finish(s);
        }

        static void Finish(CoroutineState s)
        {
            s.done = true;
            coroutines.Remove(s);
        }

        static bool Ready(CoroutineState s, bool endOfFrame)
        {
            if (s.endOfFrame != endOfFrame)
                return false;
            switch (s.wait)
            {
                case null:
                    return true;
                case Coroutine c:
                    return c.state.done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForSeconds _:
                    return Time.time >= s.resumeAt;
                default:
                    return true;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (CoroutineState s in coroutines.ToList())
            {
                if (s.done || !coroutines.Contains(s) || !Ready(s, endOfFrame))
                    continue;
                Advance(s);
            }
        }

        /// <summary>Runs a coroutine until it yields something that waits, or ends.</summary>
        static void Advance(CoroutineState s)
        {
            s.wait = null;
            s.endOfFrame = false;
            while (!s.done && s.stack.Count > 0)
            {
                IEnumerator top = s.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(s);
                    return;
                }
                if (s.done)
                    return;
                if (!more)
                {
                    s.stack.Pop();
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case IEnumerator nested when !(y is CustomYieldInstruction):
                        s.stack.Push(nested);
                        continue;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                            continue;
                        s.stack.Push(custom);
                        s.wait = null;
                        return;
                    case WaitForSeconds w:
                        s.wait = w;
                        s.resumeAt = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        s.endOfFrame = true;
                        return;
                    case Coroutine c:
                        if (c.state.done)
                            continue;
                        s.wait = c;
                        return;
                    case AsyncOperation op:
                        if (op.isDone)
                            continue;
                        s.wait = op;
                        return;
                    default:
                        s.wait = null;
                        return;
                }
            }
            Finish(s);
        }

        // ---- Invoke ----

        class InvokeState
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new InvokeState { owner = owner, method = method, at = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeState i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (!invokes.Contains(i))
                    continue;
                invokes.Remove(i);
                // A due call is removed and dropped if its behaviour has been disabled; Unity
                // still runs Invoke on a disabled behaviour.
                if (i.owner && i.owner.isActiveAndEnabled)
                    CallMessage(i.owner, i.method);
            }
        }
    }
}
