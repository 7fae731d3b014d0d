using System.Collections;
using UnityEngine;
using UView;
using TORLAVAN;
using TORLAVAN.Model.Data;
using TORLAVAN.View;
namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Overlay transition
    /// </summary>
    public class OverlayTransition : AbstractTORLAVANView
    {
        /// <summary>
        /// check to see if screen is transitioning
        /// </summary>
        public static bool isTransitioning;
        #region Unity lookup
        /// <summary>
        /// camera depth to open the screen
        /// </summary>
        [SerializeField]
        private float cameraDepth = 10000f;
        /// <summary>
        /// The overlay transition canvas group
        /// </summary>
        [Header("Components")]
        [SerializeField]
        private CanvasGroup canvasGroup = null;
        /// <summary>
        /// Gets or sets the is fading flag
        /// </summary>
        public bool IsFading { get; private set; }
        /// <summary>
        /// The ui camera to adjust the camera depth when opening.
        /// </summary>
        [SerializeField]
        private Camera uiCamera = null;
        #endregion
        //.........................................................................................
        /// <summary>
        /// TransitionVO data model
        /// </summary>
        private TransitionVO _vo;
        //.........................................................................................
        #region View API
        /// <summary>
        /// Overlay transition on create, registering this view
        /// for cleanup and setting is transitioning to true.
        /// </summary>
        protected override void OnCreate()
        {
            // A CleanupOnViewDestroyed must exist on this object or a parent. Without one,
            // GetComponentInParent returns null and this line throws. Registration happens before
            // base.OnCreate.
            GetComponentInParent<CleanupOnViewDestroyed>().view = this;

            base.OnCreate();

            // A static flag shared by every transition. It is set here and cleared by
            // ChangeLocation or Close.
            isTransitioning = true;
        }
        /// <summary>
        /// On show start event, set up the private vo.
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data)
        {
            // Raises the UI camera depth so it renders after cameras with lower depth, putting the
            // transition on top.
            uiCamera.depth = cameraDepth;
            IsFading = true;

            // data must be a TransitionVO. Any other type throws InvalidCastException, and null
            // makes the _vo.type read below throw.
            _vo = (TransitionVO)data;

            // Simple iris in animation
            if (_vo.type == TransitionVO.TransitionType.IrisIn || _vo.type == TransitionVO.TransitionType.Iris)
            {
                // AplhaRunner is started and stopped by its name string. StopCoroutine(string)
                // only stops coroutines that were started by string, so both calls must keep this
                // form.
                canvasGroup.alpha = 1f;
                // Stop all other alpha runners
                StopCoroutine(nameof(AplhaRunner));
                // Start fade in
                StartCoroutine(nameof(AplhaRunner), false);

                // Simulate complete
                Invoke(nameof(OnShowComplete), _vo.time);
            }
            // Simple iris out animation
            else if (_vo.type == TransitionVO.TransitionType.IrisOut)
            {
                // IrisOut shows with no animation. Its fade runs on hide instead.
                OnShowComplete();
            }
            else
            {
                // For every type other than IrisIn, None and IrisOut, the location changes
                // immediately here, before OnShowComplete.
                ChangeLocation(true);

                OnShowComplete();
            }
        }
        /// <summary>
        /// On hide begin, fade out depending on the vo type
        /// and complete
        /// </summary>
        protected override void OnHideStart()
        {
            // A show completion still pending from an iris in is dropped once hide begins.
            CancelInvoke(nameof(OnShowComplete));

            // _vo is null if hide arrives before any show or after an earlier hide cleared it.
            // Hide then completes at once.
            if (_vo == null)
            {
                OnHideComplete();
                return;
            }
            // Simple iris out animation
            if (_vo.type == TransitionVO.TransitionType.IrisOut || _vo.type == TransitionVO.TransitionType.Iris)
            {
                // For IrisOut and Iris, the fade runs on hide, and completion fires after _vo.time
                // seconds.
                canvasGroup.alpha = 0f;
                // Stop all other alpha runners
                StopCoroutine(nameof(AplhaRunner));
                // Start fade out
                StartCoroutine(nameof(AplhaRunner), true);

                // Simulate complete
                Invoke(nameof(OnHideComplete), _vo.time);
            }
            // Simple iris in animation
            else if (_vo.type == TransitionVO.TransitionType.IrisIn)
            {
                // Simulate complete
                Invoke(nameof(OnHideComplete), 0.05f);
            }
            else
            {
                OnHideComplete();
            }

            // Clear data to prevent double changes on hide
            // since Hide can be called from many places
            // only call location changes on show, which really only happens once
            _vo = null;
        }
        /// <summary>
        /// On show complete, check to see if vo says to change location
        /// start the show complete, dont wait vo data to change
        /// else close the screen.
        /// </summary>
        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            // Swipe transitions will do their own location change.
            if (_vo.changeLocation && _vo.type != TransitionVO.TransitionType.Swipe)
            {
                // The handler subscribes before ChangeLocation is called, so a show event raised
                // during the change is not missed. waitForShowComplete picks which controller
                // event counts as ready.
                if (_vo.waitForShowComplete)
                {
                    _controller.EventShowComplete += HandleViewReady;
                }
                else
                {
                    _controller.EventShowStart += HandleViewReady;
                }

                // Call to force change any udpates to the location/time
                ChangeLocation();
            }
            else
            {
                // With no location change, the overlay closes 0.05 s later.
                Invoke(nameof(Close), 0.05f);
            }
        }
        /// <summary>
        /// When the target location (or the reload view) is ready,
        /// unsubscribe from the controller event and close the
        /// transition screen shortly afterwards.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="view"></param>
        /// <param name="mode"></param>
        private void HandleViewReady(ViewController sender, System.Type view, ViewDisplayMode mode)
        {
            // _vo is null once OnHideStart has run. The handler then only logs and does nothing
            // else.
            if (_vo == null)
            {
                Debug.LogWarning("OverlayTransition forced to close before fully opened");
                return;
            }

            // ViewReload also counts as the target, because a forced reload of the current
            // location goes through ViewReload. The handler unsubscribes from the same event
            // chosen in OnShowComplete.
            if (view == _vo.location || view == typeof(ViewReload))
            {
                if (_vo.waitForShowComplete)
                {
                    _controller.EventShowComplete -= HandleViewReady;
                }
                else
                {
                    _controller.EventShowStart -= HandleViewReady;
                }

                Invoke(nameof(Close), 0.05f);
            }
        }
        #endregion
        //.........................................................................................
        /// <summary>
        /// Reload the location if it is forced and already current,
        /// else change the controller to the vo location
        /// </summary>
        /// <param name="immediate"></param>
        private void ChangeLocation(bool immediate = false)
        {
            // GetType returns the runtime type of currentLocation. The reload path is taken only
            // when force is set and that type equals the target. A null currentLocation throws here.
            if (_vo.force && _controller.currentLocation.GetType() == _vo.location)
            {
                _controller.ChangeLocation<ViewReload>(_vo, immediate);
            }
            else
            {
                _controller.ChangeLocation(_vo.location, _vo.data as object, immediate);
            }

            // The flag clears as soon as the change is requested, before the overlay itself
            // closes.
            isTransitioning = false;
        }
        /// <summary>
        /// Close the screen and close overlay
        /// </summary>
        private void Close()
        {
            CloseOverlay(this);
            IsFading = false;
            isTransitioning = false;
        }
        /// <summary>
        /// On close method
        /// </summary>
        protected override void OnHideComplete()
        {
            base.OnHideComplete();
        }
        #region Coroutines

        /// <summary>
        /// alpha runner that loops through alpha 0 - 1 with fade param
        /// </summary>
        /// <param name="fadeToOpacity"></param>
        private IEnumerator AplhaRunner(bool fadeToOpacity)
        {
            // The countdown subtracts 1/targetFrameRate each frame rather than real elapsed time.
            // For example, time 0.5 at targetFrameRate 60 lasts about 30 frames, whatever the
            // actual frame rate.
            float time = _vo.time;
            float totalTime = time;
            float current = fadeToOpacity ? 0 : 1;
            float target = fadeToOpacity ? 1 : 0;

            float delta = 1f / Application.targetFrameRate;

            while (time > 0f)
            {
                time -= delta;
                canvasGroup.alpha = Mathf.SmoothStep(current, target, time / totalTime);
                yield return null;
            }
            // Alpha is snapped to target only when the countdown ends within Mathf.Approximately
            // of zero.
            if (Mathf.Approximately(time, 0f))
            {
                canvasGroup.alpha = target;
            }
        }
        #endregion
    }
}
