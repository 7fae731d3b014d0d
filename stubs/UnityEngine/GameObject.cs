// Stand-in for Unity's GameObject: a named holder of components with an active flag, a tag, a
// layer and a scene. A blank placeholder (made for a serialized reference that no scene filled)
// adds whatever component GetComponent asks of it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPlaceholder;
        internal bool isAsset;
        internal int placeholderDepth;
        internal Scene sceneRef;
        bool active = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform, which is a Transform, so UI code finds one wherever it looks.
            Transform t = new RectTransform();
            t.Attach(this);
            this.components.Add(t);
            sceneRef = Engine.ActiveSceneForNewObjects;
            Engine.Register(this);
            foreach (Type c in components)
                if (!typeof(Transform).IsAssignableFrom(c))
                    AddComponent(c);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                    return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active || t.gameObject.isAsset)
                        return false;
                return true;
            }
        }

        public Scene scene { get { return transform.root.gameObject.sceneRef; } }

        internal void MoveToScene(Scene s)
        {
            sceneRef = s;
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
                return;
            bool wasActive = activeInHierarchy;
            active = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
                Engine.HierarchyActiveChanged(this, isActive);
        }

        public bool CompareTag(string value)
        {
            // Any string is compared as is, while Unity reports an error for a tag that is not
            // defined.
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return AddComponentCore(type, true);
        }

        internal Component AddComponentCore(Type type, bool requirements)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            foreach (RequireComponent req in requirements ? type.GetCustomAttributes(typeof(RequireComponent), true) : new object[0])
                if (!req.m_Type0.IsAbstract && GetComponentNoAdd(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component GetComponentNoAdd(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component c = GetComponentNoAdd(type);
            if (c == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                c = AddComponent(type);
            return c;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in Descendants(includeInactive))
            {
                Component c = go.GetComponentNoAdd(type);
                if (c != null)
                    return c;
            }
            // Unity returns null when nothing is found. A placeholder here falls back to
            // GetComponent, which adds the component to the placeholder itself.
            return isPlaceholder ? GetComponent(type) : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Active state is not checked on the way up, while Unity's GetComponentInParent skips
            // inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponentNoAdd(typeof(T));
                if (c != null)
                    return (T)(object)c;
            }
            return isPlaceholder ? GetComponent<T>() : default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> found = new List<T>();
            // Inactive ancestors are included here, unlike Unity's parameterless
            // GetComponentsInParent, which leaves them out.
            for (Transform t = transform; t != null; t = t.parent)
                found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        /// <summary>This object and all below it, depth first; inactive ones only when asked.</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Descendants(includeInactive))
                    yield return g;
        }

        public static GameObject Find(string name)
        {
            return Engine.FindGameObject(name);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            // FindGameObjectsWithTag below likewise gives an empty array where Unity throws.
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }

    }

}
