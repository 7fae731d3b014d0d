using TORLAVAN.View;
using System.Collections;
using UMA;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Abstract scene location view
    /// </summary>
    public abstract class AbstractSceneLocationView : AbstractTORLAVANView
    {
        /// <summary>
        /// The fog start distance field
        /// </summary>
        protected float _fogStartDistance;
        /// <summary>
        /// The fog end distance field
        /// </summary>
        protected float _fogEndDistance;
        /// <summary>
        /// The fog start distance t field
        /// </summary>
        protected float _fogStartDistanceT;
        /// <summary>
        /// The fog end distance t field
        /// </summary>
        protected float _fogEndDistanceT;
        /// <summary>
        ///  The scene name field
        /// </summary>
        protected string _sceneName;

        /// <summary>
        /// Gets or sets the is loading flag
        /// </summary>
        protected bool _loading { get; private set; }
        /// <summary>
        ///  The locked field
        /// </summary>
        private bool _locked;
        /// <summary>
        /// Gets or sets the is locked flag
        /// </summary>
        protected bool IsLocked
        {
            get
            {
                // Reads as locked whenever any overlay is showing, whatever _locked holds. The
                // setter only changes _locked.
                return _locked || this._controller.showingOverlays.Length != 0;
            }
            set
            {
                this._locked = value;
            }
        }

        /// <summary>
        /// Show start event to set bool is loading
        /// do not destroy this game object during loading and start loading.
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data)
        {
            _loading = true;
            // data must be the scene name as a string. Any other type makes this cast throw.
            _sceneName = (string)data;

            // Moves this view's GameObject into the DontDestroyOnLoad scene so scene loads and
            // unloads do not destroy it.
            DontDestroyOnLoad(this);

            // OnShowComplete runs only after the load has finished and the new scene is active.
            StartCoroutine(RoutineLoadScene(OnShowComplete));
        }
        /// <summary>
        /// On show complete set fog start distance
        /// to fog render setting starting distance. Do same for fog end dist.
        /// and then start the base show complete event.
        /// </summary>
        protected override void OnShowComplete()
        {
            // Captured after SetActiveScene, so these are the loaded scene's fog values. The
            // stored and T copies start equal.
            _fogStartDistanceT = _fogStartDistance = RenderSettings.fogStartDistance;
            _fogEndDistanceT = _fogEndDistance = RenderSettings.fogEndDistance;
            base.OnShowComplete();
        }
        /// <summary>
        /// On hide, set is loading to false, and start the unload coroutine
        /// </summary>
        protected override void OnHideStart()
        {
            _loading = false;

            StartCoroutine(RoutineUnloadScene());
        }
        /// <summary>
        /// Get or set the fog start distance.
        /// </summary>
        public float fogStart
        {
            get
            {
                return _fogStartDistanceT;
            }
            set
            {
                // Writes straight to the active scene's RenderSettings.
                _fogStartDistanceT = value;
                RenderSettings.fogStartDistance = _fogStartDistanceT;
            }
        }
        /// <summary>
        /// Set or get the fog end distance.
        /// </summary>
        public float fogEnd
        {
            get
            {
                return _fogEndDistanceT;
            }
            set
            {
                _fogEndDistanceT = value;
                RenderSettings.fogEndDistance = _fogEndDistanceT;
            }
        }
        #region Coroutines

        /// <summary>
        /// Routine unload scene then call the override 
        /// on hide complete method.
        /// </summary>
        IEnumerator RoutineUnloadScene()
        {
            // If the scene is not loaded, the routine waits one frame, so OnHideComplete is always
            // reached from the coroutine and never synchronously.
            if (SceneManager.GetSceneByName(_sceneName).isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(_sceneName);
            }
            else
            {
                yield return null;
            }

            OnHideComplete();
        }

        /// <summary>
        /// Routine to load a new scene and on complete allow us
        /// to use an action to show API.
        /// </summary>
        /// <param name="OnComplete"></param>
        IEnumerator RoutineLoadScene(System.Action OnComplete)
        {
            var async = SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);

            // Additive mode keeps the scenes already open. The new scene is made active only after
            // loading, so its RenderSettings such as fog and lighting take effect.
            yield return async;

            // Make the scene we just loaded the active scene
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));

            if (OnComplete != null)
            {
                OnComplete();
            }
        }
        #endregion
    }
}
