/*
 * Drives the activity HUD from an RCFData: it toggles the lives, timer, score, progress and test
 * widgets, hands out its buttons by RCFUIType, and tells the controller how much of the screen the
 * top and bottom bars cover. Setup stores the data and controller, subscribes to completion,
 * refreshes the widgets and starts a delayed pass that rebuilds layouts before it begins listening
 * for orientation changes. Each frame Update feeds the remaining time to the timer widget, and
 * wasPaused makes each pause change reach that widget only once.
 */
using System.Collections;
using UnityEngine.EventSystems;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Content;
using System;
using DG.Tweening;
using TORLAVAN.RCF;
using UnityEngine.Events;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.View;
using TORLAVAN.Student;
using Product_Student;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDStudent : MonoBehaviour
    {
        private const float TRANSITION_TIME = 0.5f;

        [Header("Environment")]
        [SerializeField] bool isTeacher = default;
        [SerializeField] Camera cameraUI = default;
        [SerializeField] Canvas canvas = default;
        [SerializeField] ScreenOrientationChangeDetector screenOrientationChangeDetector = default;

        [Header("UI")]
        [SerializeField] RectTransform[] layoutGroupRects = default;
        [SerializeField] RectTransform topViewRect = default;
        [SerializeField] RectTransform mainContentRect = default;
        [SerializeField] RectTransform marginSeePoints = default;
        [SerializeField] RectTransform margin = default;
        [SerializeField] RectTransform marginOff = default;

        [SerializeField] GameObject topBar = default;
        [SerializeField] Button buttonPause = default;
        [SerializeField] Button buttonBack = default;
        [SerializeField] Button buttonNext = default;
        [SerializeField] Button buttonDone = default;
        [SerializeField] Button buttonCheckAnswers = default;
        [SerializeField] Button buttonOneByOne = default;
        [SerializeField] Button buttonAll = default;
        [SerializeField] Button buttonReplay = default;
        [SerializeField] Button buttonTryAgain = default;
        [SerializeField] Text showAnswersText = default;

        [SerializeField] ActivityHUDProgress containerProgress = default;
        [SerializeField] ActivityHUDScore containerScore = default;
        [SerializeField] ActivityHUDTimer containerTimer = default;
        [SerializeField] ActivityHUDLives containerLives = default;
        [SerializeField] ActivityHUDTest containerTest = default;

        [Header("Prefabs")]
        [SerializeField] ScoreCircle prefabScoreCircle = default;
        [SerializeField] Transform prefabProgress;
        [SerializeField] Transform prefabWrong;

        private RCFData data;
        private RCFActivitySetController controller;
        /// <summary>
        /// The last pause state passed to the timer widget; UpdateTimer compares against it so
        /// TogglePaused runs only on a change.
        /// </summary>
        private bool wasPaused;
        private CanvasScaler canvasScaler;
        /// <summary>
        /// Set to true once DelaySetup's first layout pass has finished, and set back to false in
        /// OnDestroy.
        /// </summary>
        private bool isFirstTimeSetup;

        public bool IsFirstTimeSetup => isFirstTimeSetup;
        public Text ShowAnswersText => showAnswersText;

        /// <summary>
        /// Bottom edge of the interaction area in screen pixels, sent to the controller by
        /// UpdateContentHeight.
        /// </summary>
        public int InteractionAreaHeightBottom
        {
            get
            {
                RectTransform borderTransform = mainContentRect;

                if (controller.viewMode == ViewMode.Reattempt)
                {
                    borderTransform = marginSeePoints;
                }
                else if(topBar.activeInHierarchy)
                {
                    borderTransform = margin;
                }
                else
                {
                    borderTransform = marginOff;
                }

                // The rect finally used is the teacher control bar's bottom container when this is
                // the teacher HUD, the top bar is hidden and that overlay is open; otherwise it is
                // the top bar's own rect.
                if (isTeacher && !topBar.gameObject.activeInHierarchy && ViewControllerProxy.instance.GetViewController().IsOverlayOpen<OverlayControlbar>())
                {
                    //Teacher ui
                    borderTransform = ViewControllerProxy.instance.GetViewController().GetOverlay<OverlayControlbar>().ContainerBottomRect;
                }
                else
                {
                    borderTransform = topBar.GetComponent<RectTransform>();
                }

                // The local point (0, rect height) of the chosen rect is converted to screen space
                // through the UI camera, and its y, rounded to whole pixels, is the result.
                Vector2 scrollMarginPosition = borderTransform.TransformPointFromRectTransformToScreenSpace(cameraUI, Vector2.up * borderTransform.rect.height);
                Debug.Log("Bottom border size:: " + Mathf.RoundToInt(scrollMarginPosition.y));
                return Mathf.RoundToInt(scrollMarginPosition.y);
            }
        }

        public int InteractionAreaHeightTop
        {
            get
            {
                // With no top view, or with the top view inactive, nothing covers the top of the
                // screen, so the margin is 0.
                if (topViewRect == null || !topViewRect.gameObject.activeInHierarchy)
                {
                    return 0;
                }

                RectTransform borderTransform = topViewRect;
                // rect.yMax - rect.height equals rect.yMin, so this is the top view's bottom edge;
                // Screen.height minus its y is how far the view reaches down, e.g. an edge at y
                // 1720 on a 1920-high screen gives 200.
                Vector2 scrollMarginPosition = borderTransform.TransformPointFromRectTransformToScreenSpace(cameraUI, Vector2.up * (borderTransform.rect.yMax - borderTransform.rect.height));
                Debug.Log("Top border size:: " + Mathf.RoundToInt(Screen.height - scrollMarginPosition.y));
                return Mathf.RoundToInt(Screen.height - scrollMarginPosition.y);
            }
        }

        public int InteractionAreaMarginLeft
        {
            get
            {
                return 0;
            }
        }

        public int InteractionAreaMarginRight
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Binds the canvas to the UI camera and hides every button group and widget container
        /// until Setup or SetActive shows them; only the Pause and Back groups are optional, so
        /// only they are null-checked.
        /// </summary>
        protected void Awake()
        {
            canvas.worldCamera = cameraUI;
            
            canvasScaler = GetComponentInChildren<CanvasScaler>();

            wasPaused = false;

            if (buttonPause != null) buttonPause.transform.parent.gameObject.SetActive(false);
            if (buttonBack != null) buttonBack.transform.parent.gameObject.SetActive(false);
            buttonNext.transform.parent.gameObject.SetActive(false);
            buttonDone.transform.parent.gameObject.SetActive(false);
            buttonTryAgain.transform.parent.gameObject.SetActive(false);
            buttonCheckAnswers.transform.parent.gameObject.SetActive(false);

            containerProgress.gameObject.SetActive(false);
            containerTimer.gameObject.SetActive(false);
            containerScore.gameObject.SetActive(false);
            containerLives.gameObject.SetActive(false);
            containerTest.gameObject.SetActive(false);
        }

        /// <summary>
        /// An orientation change re-checks whether the top view has visible content, then reruns
        /// the layout pass with a two-frame wait, and that pass also reports the new content
        /// height.
        /// </summary>
        private void HandleScreenOrientationChange(ScreenOrientation orientation)
        {
            HandleTopViewToggle();
            StartCoroutine(DelayLayoutRebuild(framesToWait: 2));
        }

        /// <summary>
        /// Keeps the top view active only if some grandchild is activeSelf; children that have no
        /// children of their own don't count, and the first active grandchild found ends the
        /// search.
        /// </summary>
        private void HandleTopViewToggle()
        {
            for (int i = 0; i < topViewRect.childCount; i++)
            {
                var child = topViewRect.GetChild(i);
                if (child.childCount > 0)
                {
                    for (int j = 0; j < child.childCount; j++)
                    {
                        if (child.GetChild(j).gameObject.activeSelf)
                        {
                            topViewRect.gameObject.SetActive(true);
                            return;
                        }
                    }
                }
            }
            topViewRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// Types with no case here return null, as does any button left unassigned; SetActive,
        /// SetInteractable and the listener methods ignore a null.
        /// </summary>
        public Button Get(RCFUIType type)
        {
            switch (type)
            {
                case RCFUIType.Back:
                    return buttonBack;
                case RCFUIType.Next:
                    return buttonNext;
                case RCFUIType.Done:
                    return buttonDone;
                case RCFUIType.CheckAnswers:
                    return buttonCheckAnswers;
                case RCFUIType.OneByOne:
                    return buttonOneByOne;
                case RCFUIType.All:
                    return buttonAll;
                case RCFUIType.Replay:
                    return buttonReplay;
                case RCFUIType.TryAgain:
                    return buttonTryAgain;
                case RCFUIType.Pause:
                    return buttonPause;
            }

            return null;
        }

        public void SetActive(RCFUIType type, bool to)
        {
            Button button = Get(type);
            if (button != null)
            {
                // Visibility is set on the button's parent, the same object Awake hides, so the
                // whole group shows or hides together.
                button.transform.parent.gameObject.SetActive(to);

                if (to)
                {
                    // After showing, the button's rect and then every listed layout group are
                    // rebuilt at once, so sizes settle this frame instead of at the next layout
                    // pass.
                    LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)button.transform);
                    RebuildLayouts();
                }
            }
        }

        public bool IsButtonActiveAndInteractable(RCFUIType type)
        {
            Button button = Get(type);
            // Uses activeInHierarchy on the parent group, so a hidden ancestor also makes this
            // false even if the group itself is active.
            return button.transform.parent.gameObject.activeInHierarchy && button.interactable;
        }

        public void SetInteractable(RCFUIType type, bool to)
        {
            Button button = Get(type);
            if (button != null)
            {
                button.interactable = to;
            }
        }

        public void SubscribeListener(RCFUIType type, UnityAction function)
        {
            Button button = Get(type);
            if (button != null)
            {
                button.onClick.AddListener(function);
            }
        }

        public void UnsubscribeListener(RCFUIType type, UnityAction function)
        {
            Button button = Get(type);
            if (button != null)
            {
                button.onClick.RemoveListener(function);
            }
        }


        public void ResetButtonAllText()
        {
            if (buttonAll != null)
            {
                // Writes to the first Text found under the All button; SetButtonAllText replaces
                // the same label.
                buttonAll.GetComponentInChildren<Text>().text = "All";
            }
        }

        public void SetButtonAllText(string showAnswers)
        {
            if (buttonAll != null)
            {
                buttonAll.GetComponentInChildren<Text>().text = showAnswers;
            }
        }

        /// <summary>
        /// Turning the canvas scaler off and on again makes it apply its scaling once more after
        /// every Awake has run.
        /// </summary>
        private void Start()
        {
            canvasScaler.enabled = false;
            canvasScaler.enabled = true;
        }

        /// <summary>
        /// Unsubscribes from the controller and from the orientation detector so neither can call
        /// back into a destroyed HUD.
        /// </summary>
        private void OnDestroy()
        {
            isFirstTimeSetup = false;
            controller.EventComplete -= HandleEventGameComplete;

            if (screenOrientationChangeDetector)
            {
                screenOrientationChangeDetector.OnOrientationChange -= HandleScreenOrientationChange;
            }
        }

        public void StopTimer()
        {
            containerTimer.Stop();
        }

        protected void Update()
        {
            UpdateTimer();
        }

        protected void UpdateTimer()
        {
            // Update runs from the first frame, before Setup supplies data, and this guard keeps
            // the timer cleared during that time and until the activity starts.
            if (data == null || data.HasStarted == false)
            {
                // Clear container timer automatically when data doesn't exist.
                containerTimer.Clear();
                return;
            }

            // Display timer
            if (data.TimeLimit > 0)
            {
                if (data.Paused)
                {
                    // Display paused state.
                    if (wasPaused == false)
                    {
                        // Runs only on the first paused frame; wasPaused stays true on later
                        // paused frames, so the pause sound and tick stop happen once.
                        containerTimer.TogglePaused(true, data.timeRemaining, data.TimeLimit, data.HasTimerStarted);
                    }
                    wasPaused = true;
                    return;
                }

                // The first unpaused frame after a pause resumes the widget before the time is
                // shown again.
                if (wasPaused == true)
                {
                    // Play sound effects.
                    containerTimer.TogglePaused(false, data.timeRemaining, data.TimeLimit, data.HasTimerStarted);
                    wasPaused = false;
                }

                containerTimer.ShowTime(data.timeRemaining, data.TimeLimit);
            }
        }

        public void ShowTopBar(bool show)
        {
            topBar.SetActive(show);
        }

        /// <summary>
        /// Stores the controller and data that every later refresh and height report read,
        /// subscribes to completion, sets widget visibility from flags on data, and starts
        /// DelaySetup; the first height report is left to the orientation handler or
        /// UpdateContentHeight.
        /// </summary>
        public void Setup(RCFActivitySetController controller, RCFData data)
        {
            this.data = data;
            this.controller = controller;

            controller.EventComplete += HandleEventGameComplete;

            // Show lives.
            containerLives.gameObject.SetActive((data.StartLives > 0));
            // Initialize runs even when lives are hidden, so a StartLives of 0 simply leaves an
            // empty row.
            containerLives.Initialize(data.StartLives);

            // Show timer.
            containerTimer.gameObject.SetActive(data.IsChallenge);

        // Show score.
            containerScore.gameObject.SetActive(data.HasScore);

            // Show container progress or test, not both.
            if (data.IsTest)
            {
                containerTest.gameObject.SetActive(true);
                // The test widget gets the ScoredItems list itself and the total count, and builds
                // one slot per item to be scored.
                containerTest.Setup(data.ScoredItems, data.TotalItemCount);
            }
            else
            {
                containerTest.gameObject.SetActive(false);
                containerProgress.gameObject.SetActive(data.HasProgress);
            }

            // Fills the score, progress, test slots and lives from data straight away, before the
            // delayed layout pass.
            UpdateContent();

            // Show default timer
            containerTimer.ShowTime(data.ActivitySet.Timer - 1, data.ActivitySet.Timer - 1);

            StartCoroutine(DelaySetup());
        }

        //Temporary workaround for Canvas Scaler prioritized height on first rotattion. Also addresses issue on status bar UI position on device rotations
        private IEnumerator DelaySetup()
        {
            yield return null;
            HandleTopViewToggle();
            yield return StartCoroutine(DelayLayoutRebuild(framesToWait: 2, false));
            isFirstTimeSetup = true;
            if (screenOrientationChangeDetector)
            {
                screenOrientationChangeDetector.OnOrientationChange += HandleScreenOrientationChange;
            }
        }

        //Temporary workaround for Canvas Scaler prioritized height on first rotattion. Affects display layout.
        private IEnumerator DelayLayoutRebuild(int framesToWait = 1, bool isUpdateHeight = true)
        {
            var resolution = canvasScaler.referenceResolution;
            canvasScaler.referenceResolution = new Vector2(resolution.y, resolution.x);
            for (int i = 0; i < framesToWait; i++)
            {
                yield return null;
            }
            Debug.Log("Force update.. " + framesToWait);
            RebuildLayouts();

            yield return null;
            controller.InteractibilitySetting(!controller.Data.Paused && !controller.Data.IsComplete); //Need to reset interactibility or else app gets stuck waiting for a button

            WebviewManager.SetAutoRotation(true);
            yield return new WaitForSeconds(0.05f); // WebGL workaround
            if (isUpdateHeight)
            {
                UpdateContentHeight();
            }
            

            canvasScaler.enabled = false;
            canvasScaler.enabled = true;
        }
        private void RebuildLayouts()
        {
            for (int i = 0; i < layoutGroupRects.Length; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroupRects[i]);
            }
        }

        /// <summary>
        /// Any exception while measuring or reporting is logged by its message and dropped, so the
        /// calling coroutine still reaches its final scaler toggle.
        /// </summary>
        public void UpdateContentHeight()
        {
            try
            {
                controller.UpdateHeight(InteractionAreaHeightBottom, InteractionAreaHeightTop, InteractionAreaMarginLeft, InteractionAreaMarginRight);
            }
            catch(Exception ex)
            {
                Debug.Log("Failed to update height. Reason: " + ex.Message);
            }
        }

        ///FORCE UPDATE
        public void ForceUpdate()
        {
            // Refreshes the widgets only after Setup has supplied data.
            if (data != null)
            {
                UpdateContent();
            }
        }


        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Reads data again on each call and pushes it to the test slots, score, progress and
        /// lives, in that order.
        /// </summary>
        private void UpdateContent()
        {
            containerTest.UpdateTest();

            // Update score
            containerScore.UpdateScore(data.CurrentScore);

            // Update progress
            if (data.IsComplete)
            {
                // Once complete, count 2 against target 1 becomes 2 / (1 + 1) = 1 inside
                // UpdateProgress, which is a full bar.
                containerProgress.UpdateProgress(2, 1, data.ActivitySet.PassPercentage);
            }
            else
            {
                // Both values are lowered by one and UpdateProgress adds one back to the target,
                // so item 3 of 5 gives 2 / 5 = 0.4.
                containerProgress.UpdateProgress(data.CurrentItemCount - 1, data.TotalItemCount - 1, data.ActivitySet.PassPercentage);
            }


            // Update lives
            containerLives.UpdateLives(data.Lives);
        }

        private int GetMusicScale()
        {
            if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge) 
            {
                return Mathf.Clamp(1 + Mathf.FloorToInt((Time.realtimeSinceStartup - data.StartTime) / data.TimeLimit * 10), 1, 10);
            }
            else
            {
                return Mathf.Clamp(1 + Mathf.FloorToInt((float)data.CurrentItemCount / data.TotalItemCount * 10), 1, 10);
            }
        }

        /// <summary>
        /// On completion the widgets get a final refresh from data and the music is stopped.
        /// </summary>
        private void HandleEventGameComplete(AbstractActivity sender, ActivityResultVO result)
        {
            UpdateContent();
            MusicProxy.instance.Stop(2);
            Hide();
        }
    }
}
