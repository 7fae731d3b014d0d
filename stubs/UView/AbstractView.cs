// Stand-in for uView's AbstractView: the base of every screen. The ViewController creates it, shows
// it with data and hides it; a view that animates overrides the hooks and calls the next step later.
using System;
using UnityEngine;

namespace UView
{
    public enum ViewDisplayMode { Location, Overlay }

    public enum ViewState { Created, Showing, Active, Hiding, Hidden }

    public abstract class AbstractView : MonoBehaviour
    {
        protected ViewController _controller;
        internal AbstractView parentView;

        public ViewState state { get; private set; }
        public ViewDisplayMode displayMode { get; private set; }

        /// <summary>Raised when DestroyView runs.</summary>
        public event Action OnViewDestroyed;

        internal void Create(ViewController controller, ViewDisplayMode mode)
        {
            _controller = controller;
            displayMode = mode;
            state = ViewState.Created;
            OnCreate();
        }

        internal void Show(object data)
        {
            state = ViewState.Showing;
            _controller.Raise(0, this);
            OnShowStart(data);
        }

        internal void Hide()
        {
            if (state == ViewState.Hiding || state == ViewState.Hidden)
                return;
            state = ViewState.Hiding;
            _controller.Raise(2, this);
            OnHideStart();
        }

        protected virtual void OnCreate() { }

        protected virtual void OnShowStart(object data = null)
        {
            OnShowComplete();
        }

        protected virtual void OnShowComplete()
        {
            if (state != ViewState.Showing)
                return;
            state = ViewState.Active;
            _controller.Raise(1, this);
        }

        protected virtual void OnHideStart()
        {
            OnHideComplete();
        }

        protected virtual void OnHideComplete()
        {
            if (state == ViewState.Hidden)
                return;
            state = ViewState.Hidden;
            _controller.Raise(3, this);
            DestroyView();
            _controller.HideCompleted(this);
        }

        public virtual void DestroyView()
        {
            state = ViewState.Hidden;
            OnViewDestroyed?.Invoke();
            if (this)
                Destroy(gameObject);
        }

        public void ChangeLocation<T>(object data = null, bool immediate = false) where T : AbstractView
        {
            _controller.ChangeLocation(typeof(T), data, immediate);
        }

        public void ChangeLocation(Type type, object data = null, bool immediate = false)
        {
            _controller.ChangeLocation(type, data, immediate);
        }

        public AbstractView OpenOverlay<T>(object data = null, bool immediate = false) where T : AbstractView
        {
            return _controller.OpenOverlay(typeof(T), data, immediate);
        }

        public AbstractView OpenOverlay<T>(object data, AbstractView parent) where T : AbstractView
        {
            return _controller.OpenOverlay(typeof(T), data, parent);
        }

        public void CloseOverlay(AbstractView view)
        {
            _controller.CloseOverlay(view);
        }

        public void CloseOverlay<T>() where T : AbstractView
        {
            _controller.CloseOverlay<T>();
        }
    }
}
