// Stand-in for uView's ViewController: one location at a time and a stack of overlays. A view that
// opens is a new GameObject from a blank view prefab (Resources "Views/<type name>") carrying the
// view's component, under this object's child Views; it is then created, shown, and later hidden and destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UView
{
    public class ViewController : MonoBehaviour
    {
        /// <summary>Type name (full or short) of the location shown at Start; empty shows none.</summary>
        public string startingLocation;

        public event Action<ViewController, Type, ViewDisplayMode> EventShowStart;
        public event Action<ViewController, Type, ViewDisplayMode> EventShowComplete;
        public event Action<ViewController, Type, ViewDisplayMode> EventHideStart;
        public event Action<ViewController, Type, ViewDisplayMode> EventHideComplete;

        readonly List<AbstractView> overlays = new List<AbstractView>();
        AbstractView hidingLocation;
        Type pendingLocation;
        object pendingData;

        public AbstractView currentLocation { get; private set; }
        public Type lastLocation { get; private set; }
        Transform views;

        /// <summary>Views open in a child of this object (as under a prefab's canvas, whose root holds the UI camera).</summary>
        public Transform viewParent
        {
            get
            {
                if (views == null)
                    (views = new GameObject("Views").transform).SetParent(transform, false);
                return views;
            }
        }
        public AbstractView[] showingOverlays { get { return overlays.ToArray(); } }
        public int showingOverlaysCount { get { return overlays.Count; } }

        void Start()
        {
            if (string.IsNullOrEmpty(startingLocation) || currentLocation != null)
                return;
            Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .FirstOrDefault(x => typeof(AbstractView).IsAssignableFrom(x) && !x.IsAbstract && (x.FullName == startingLocation || x.Name == startingLocation));
            if (t == null)
                Debug.LogError("ViewController: no view named " + startingLocation);
            else
                Setup(t);
        }

        static Type[] Types(System.Reflection.Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (Exception)
            {
                return Type.EmptyTypes;
            }
        }

        /// <summary>Starts this controller at the given location.</summary>
        public void Setup(Type location)
        {
            ChangeLocation(location, null, true);
        }

        /// <summary>Raises EventShowStart, EventShowComplete, EventHideStart or EventHideComplete (0-3).</summary>
        internal void Raise(int which, AbstractView view)
        {
            Action<ViewController, Type, ViewDisplayMode> e = which == 0 ? EventShowStart : which == 1 ? EventShowComplete : which == 2 ? EventHideStart : EventHideComplete;
            e?.Invoke(this, view.GetType(), view.displayMode);
        }

        AbstractView Create(Type type, ViewDisplayMode mode)
        {
            GameObject prefab = Resources.Load<GameObject>("Views/" + type.Name);
            GameObject go = Instantiate(prefab, viewParent, false);
            go.name = type.Name;
            AbstractView view = (AbstractView)go.AddComponent(type);
            view.Create(this, mode);
            return view;
        }

        public void ChangeLocation<T>(object data = null, bool immediate = false) where T : AbstractView
        {
            ChangeLocation(typeof(T), data, immediate);
        }

        /// <summary>Hides the current location; the new one opens at once when immediate, else once the old has hidden.</summary>
        public void ChangeLocation(Type type, object data = null, bool immediate = false)
        {
            if (currentLocation != null)
            {
                AbstractView old = currentLocation;
                lastLocation = old.GetType();
                if (!immediate)
                {
                    pendingLocation = type;
                    pendingData = data;
                    if (hidingLocation == null)
                    {
                        hidingLocation = old;
                        HideView(old);
                    }
                    return;
                }
                currentLocation = null;
                HideView(old);
            }
            ShowLocation(type, data);
        }

        void ShowLocation(Type type, object data)
        {
            pendingLocation = null;
            currentLocation = Create(type, ViewDisplayMode.Location);
            currentLocation.Show(data);
        }

        /// <summary>Hides a view after closing the overlays opened over it.</summary>
        void HideView(AbstractView view)
        {
            foreach (AbstractView child in overlays.Where(o => o.parentView == view).ToList())
                CloseOverlay(child);
            view.Hide();
        }

        internal void HideCompleted(AbstractView view)
        {
            if (view != hidingLocation)
                return;
            hidingLocation = null;
            if (currentLocation == view)
                currentLocation = null;
            if (pendingLocation != null)
                ShowLocation(pendingLocation, pendingData);
        }

        public AbstractView OpenOverlay<T>(object data = null, bool immediate = false) where T : AbstractView
        {
            return OpenOverlay(typeof(T), data, immediate);
        }

        public AbstractView OpenOverlay<T>(object data, AbstractView parent) where T : AbstractView
        {
            return OpenOverlay(typeof(T), data, parent);
        }

        public AbstractView OpenOverlay(Type type, object data = null, bool immediate = false)
        {
            return OpenOverlay(type, data, null);
        }

        /// <summary>Pushes an overlay; one opened over a parent view closes with it.</summary>
        public AbstractView OpenOverlay(Type type, object data, AbstractView parent)
        {
            AbstractView view = Create(type, ViewDisplayMode.Overlay);
            view.parentView = parent;
            overlays.Add(view);
            view.Show(data);
            return view;
        }

        public void CloseOverlay(AbstractView view)
        {
            if (view != null && overlays.Remove(view))
                HideView(view);
        }

        public void CloseOverlay<T>() where T : AbstractView
        {
            CloseOverlay(typeof(T));
        }

        public void CloseOverlay(Type type)
        {
            foreach (AbstractView view in overlays.Where(o => o.GetType() == type).ToList())
                CloseOverlay(view);
        }

        public void CloseAllOverlays()
        {
            foreach (AbstractView view in Enumerable.Reverse(overlays.ToList()))
                CloseOverlay(view);
        }

        public bool IsOverlayOpen<T>() where T : AbstractView
        {
            return IsOverlayOpen(typeof(T));
        }

        public bool IsOverlayOpen(Type type)
        {
            return overlays.Any(o => o.GetType() == type);
        }

        public T GetOpenedOverlay<T>() where T : AbstractView
        {
            return overlays.OfType<T>().LastOrDefault();
        }

        public T GetOverlay<T>() where T : AbstractView
        {
            return overlays.OfType<T>().LastOrDefault();
        }

        /// <summary>Destroys every view at once, without hiding.</summary>
        public void UnloadAll()
        {
            List<AbstractView> all = overlays.ToList();
            all.Add(hidingLocation);
            all.Add(currentLocation);
            overlays.Clear();
            currentLocation = hidingLocation = null;
            pendingLocation = null;
            foreach (AbstractView v in all)
                if (v)
                    v.DestroyView();
        }
    }
}
