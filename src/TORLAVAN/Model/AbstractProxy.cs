/*
 * Provides one shared instance per proxy type. Each is created on demand as a component on its own
 * child of a persistent root object and is found again through a dictionary keyed by type.
 * AbstractLoadableProxy adds a load state that Load resets and that only the first dispatch after
 * it sets. Proxies can be removed by type, and once quitting begins no instance is handed out.
 * ApplicationFocusProxy folds focus and pause messages into one HasFocus flag with a change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TORLAVAN.Model
{
    public abstract class AbstractLoadableProxy : AbstractProxy
    {
        public bool IsDone { get; private set; }
        public bool Success { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// Resets all three state values so the next DispatchLoaded or DispatchFailedToLoad takes
        /// effect. Without this reset, a later dispatch is only logged.
        /// </summary>
        public virtual void Load()
        {
            IsDone = false;
            error = null;
            Success = false;
        }

        public void DispatchLoaded()
        {
            if (!IsDone)
            {
                IsDone = true;
                Success = true;
                this.error = error;
                Debug.Log("[" + GetType() + "] Loaded");
            }
            else
            {
                Debug.Log("[" + GetType() + "] was already loaded");
            }
        }

        /// <summary>
        /// Records the failure once. With skipPopup the CancelLoading subscribers run at once;
        /// otherwise the error popup receives them as its callback.
        /// </summary>
        public void DispatchFailedToLoad(string error, bool skipPopup = false)
        {
            if (!IsDone)
            {
                IsDone = true;
                Success = false;
                this.error = error;

                Debug.LogWarningFormat("<color=red>[{0}] Failed to load: {1}</color>", gameObject.name, error);

                if (skipPopup)
                {
                    CancelLoading();
                }
                else
                {
                    ErrorPopupProxy.instance.OpenProxyErrorPopup(this, error, CancelLoading);
                }
            }
            else
            {
                Debug.Log("[" + GetType() + "] was already loaded");
            }
        }

        public event Action CancelLoading = delegate { };
    }

    public abstract class AbstractProxy : MonoBehaviour
    {
        protected static bool quitting = false;
        private static object LOCK = new object();
        private static GameObject proxyObject = null;
        static Dictionary<Type, AbstractProxy> lookup;

        /// <summary>
        /// Returns the single registered instance of T and creates it on the first call. After
        /// OnApplicationQuit it returns null, so instance getters built on it yield null during
        /// shutdown.
        /// </summary>
        protected static T GetOrCreateProxy<T>() where T : AbstractProxy
        {
            if (quitting)
                return null;

            if (proxyObject == null)
            {
                lock (LOCK)
                {
                    proxyObject = new GameObject("Proxies");
                    DontDestroyOnLoad(proxyObject);
                }
            }

            if (lookup == null)
            {
                lock (LOCK)
                {
                    lookup = new Dictionary<Type, AbstractProxy>();
                }
            }

            AbstractProxy proxy;
            if (!lookup.TryGetValue(typeof(T), out proxy))
            {
                lock (LOCK)
                {
                    // Each proxy type gets its own GameObject under the root, named after the
                    // type. AddComponent runs the component's Awake here, before the instance is
                    // returned.
                    proxy = new GameObject(typeof(T).ToString()) { transform = { parent = proxyObject.transform } }.AddComponent<T>();
                    lookup.Add(typeof(T), proxy);
                }
            }
            return proxy as T;
        }

        /// <summary>
        /// Destroys every registered proxy whose type is not in proxiesToKeep and drops it from the
        /// lookup, so the next instance access creates a fresh one.
        /// </summary>
        public static void RemoveAllProxiesExcept(List<Type> proxiesToKeep)
        {
            if (proxyObject == null || lookup == null)
            {
                Debug.LogError("No proxies exist");
                return;
            }

            // Iterates over a copy of the keys because entries are removed from the dictionary
            // inside the loop.
            List<Type> dictionaryList = lookup.Keys.ToList();

            foreach (Type t in dictionaryList)
            {
                if (!proxiesToKeep.Contains(t))
                {
                    Component proxies = proxyObject.GetComponentInChildren(t);
                    if (proxies == null)
                    {
                        Debug.LogError("Proxy should never exist outside parent!");
                        continue;
                    }

                    // delete proxy from dictionary lookup
                    lookup.Remove(t);

                    // destroy the component game object 
                    Destroy(proxies.gameObject);
                }
            }
        }

        /// <summary>
        /// Removes only this proxy by passing every other registered type as the keep list.
        /// </summary>
        public void DeleteSelf()
        {
            if (proxyObject == null || lookup == null)
            {
                Debug.LogError("No proxies exist");
                return;
            }

            Type thisType = GetType();
            List<Type> dictionaryList = lookup.Keys.ToList();

            if (dictionaryList.Contains(thisType))
            {
                dictionaryList.Remove(thisType);
                RemoveAllProxiesExcept(dictionaryList);
            }
            else
            {
                Debug.LogWarning("This proxy is not registered, cannot delete");
            }
        }

        protected virtual void Update()
        {

        }

        protected virtual void OnApplicationQuit()
        {
            // Static and shared by all proxies; GetOrCreateProxy checks it first.
            quitting = true;
        }
    }

    /// <summary>
    ///  Have this class watch for application change pause or focus state.  Allows this to be passed off to other areas
    /// that need to be aware and keep the current state.
    /// </summary>
    public class ApplicationFocusProxy : AbstractLoadableProxy
    {
        public static ApplicationFocusProxy instance
        {
            get { return GetOrCreateProxy<ApplicationFocusProxy>(); }
        }

        public delegate void FocusChangeEvent(bool hasFocus);
        public event FocusChangeEvent OnFocusChanged = delegate { };

        /// <summary>
        /// Starts false and changes only through the two messages below, each of which raises
        /// OnFocusChanged only when the value really changes.
        /// </summary>
        public bool HasFocus = false;

        /// <summary>
        /// Unity message when the player application has changed focus (control changed to or from this app).
        /// </summary>
        /// <param name="newFocusState"> If new state for the app has focus or not.</param>
        protected void OnApplicationFocus(bool newFocusState)
        {
            if (newFocusState != HasFocus)
            {
                HasFocus = newFocusState;
                OnFocusChanged(HasFocus);
            }
        }

        /// <summary>
        /// Unity message when the player has pause or unpause.
        /// </summary>
        /// <param name="newPauseState"> if new state for the app has pause or not.</param>
        protected void OnApplicationPause(bool newPauseState)
        {
            // A pause counts as lost focus, so pause true maps to HasFocus false. Resuming while
            // HasFocus is false sets it to true and raises the event.
            if (!newPauseState != HasFocus)
            {
                HasFocus = !newPauseState;
                OnFocusChanged(HasFocus);
            }
        }
    }
}
