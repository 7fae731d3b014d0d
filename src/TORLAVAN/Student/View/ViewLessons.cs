/*
 * Drives the island roaming screen for one unit. OnShowStart resolves the unit, lesson and
 * activity from whatever value opened the view. OnShowComplete then hooks the
 * IslandSceneController found in the scene, builds the lesson layout and starts with an intro, an
 * unlock sequence or an overlay. Until then the view is locked with its buttons hidden, and
 * HandleIntroComplete is the common end point that restores them and saves the player's position.
 * LateUpdate feeds the scene controller each frame until the view starts exiting, and the activity
 * select overlay's events are wired and unwired through the view controller's show and hide
 * events.
 */
using Analytics;
using TORLAVAN.Content;
using TORLAVAN.Islands;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.Components;
using TORLAVAN.View;
using UView;
using UnityEngine;
using UnityEngine.UI;
using Opencoding.Console;

namespace TORLAVAN.Student.View
{
    public class ViewLessons : AbstractSceneLocationView
    {
        /// <summary>
        /// Hashed once so SetNextUnitVisibility can set the animator's "visible" bool without
        /// hashing the string on each call.
        /// </summary>
        private static int visibileAnimatorParameterHash = Animator.StringToHash("visible");

        [Header("Components")]
        [SerializeField] private Button _buttonMap;
        [SerializeField] private ProfileBadge _profilePrefab;
        [SerializeField] private RectTransform _profileContainer;
        [SerializeField] private Button _buttonIslandSelect;
        [SerializeField] private Button nextUnitButton;
        [SerializeField] private Animator nextUnitButtonAnimator;

        private ProfileBadge profileBadge;
        private IslandSceneController sceneController;

        /// <summary>
        /// These are set together in OnShowStart: a UnitVO leaves _jumpTo and _focusActivity null,
        /// and a LessonVO leaves only _focusActivity null.
        /// </summary>
        private UnitVO _unit;
        private LessonVO _jumpTo;
        private ActivitySetVO _focusActivity;
        /// <summary>
        /// Stays true from an activity launch or OnHideStart until the next OnShowStart, and makes
        /// LateUpdate stop updating the scene.
        /// </summary>
        private bool _exiting;
        private bool _zoomedOut = false;

        private float _farClipPlane;

        /// <summary>
        /// Set only when the view is opened with a UnitVO and cleared after the first
        /// OnShowComplete, so the saved world position is used once per entry.
        /// </summary>
        private bool jumpPlayerOnLoadComplete;

        protected override void OnCreate()
        {
            // The badge is created from the prefab under _profileContainer and set up once here;
            // later shows and the profile overlay's hide only refresh it.
            profileBadge = Instantiate(_profilePrefab.gameObject, _profileContainer).GetComponentInChildren<ProfileBadge>();
            profileBadge.Setup();

            _buttonMap.onClick.AddListener(HandleMapPressedEvent);
            _buttonIslandSelect.onClick.AddListener(GotoIslandSelect);
            nextUnitButton.onClick.AddListener(() => FindFirstObjectByType<IslandSceneController>().PlayOutro2());

            var course = TORLAVAN.Model.CourseProxy.instance.CurrentCourse;
            // The course is checked only at creation, so the "Finish!" label stays for the life of
            // this view.
            if (TORLAVAN.RCF.StudentProgressProxy.instance.IsCoursePassed(course))
            {
                nextUnitButton.GetComponentInChildren<Text>().text = "Finish!";
            }

            // These controller events let the view attach to and detach from the activity select
            // overlay, refresh the badge after the profile overlay closes, and deselect after a
            // hardlock message.
            _controller.EventShowComplete += HandleEventShowComplete;
            _controller.EventHideComplete += HandleEventHideComplete;
        }

        public override void DestroyView()
        {
            _buttonMap.onClick.RemoveListener(HandleMapPressedEvent);
            _buttonIslandSelect.onClick.RemoveListener(GotoIslandSelect);
            // The next-unit listener was added as a lambda, so there is no reference to pass to
            // RemoveListener and all of the button's listeners are removed instead.
            nextUnitButton.onClick.RemoveAllListeners();

            _controller.EventShowComplete -= HandleEventShowComplete;
            _controller.EventHideComplete -= HandleEventHideComplete;
            base.DestroyView();
        }

        protected override void OnShowStart(object data)
        {
            // Reset on each show, since an earlier activity launch or hide may have left IsLocked
            // and _exiting set.
            IsLocked = false;
            _exiting = false;
            _zoomedOut = false;

            AnalyticsTrackerProxy.instance.RegisterScreenView("Island Roaming");
            AnalyticsTrackerProxy.instance.SendStartIslandRoamingTiming();

            _buttonMap.enabled = true;

            //Update profile
            profileBadge.UpdateProfile(ItemProxy.instance.CraftPoints);

            // An ActivitySetVO is resolved up to its lesson and unit, and a LessonVO up to its
            // unit. For example, an activity set of lesson L in unit U gives _focusActivity set,
            // _jumpTo L and _unit U.
            if (data is LessonVO lessonVo)
            {
                _focusActivity = null;
                _jumpTo = lessonVo;
                _unit = CourseProxy.instance.FindUnitForLesson(_jumpTo);
            }
            else if (data is ActivitySetVO activityVo)
            {
                _focusActivity = activityVo;
                _jumpTo = CourseProxy.instance.FindLessonForActivity(_focusActivity);
                _unit = CourseProxy.instance.FindUnitForLesson(_jumpTo);
            }
            else if (data is UnitVO unitVo)
            {
                _focusActivity = null;
                _unit = unitVo;
                _jumpTo = null;

                jumpPlayerOnLoadComplete = true;
            }
            else
            {
                Debug.LogError("Unit Missing!");
            }

            // The unit's scene becomes the scene this location view shows, and OnShowComplete then
            // runs at once rather than being waited for.
            _sceneName = _unit.scene;

            OnShowComplete();
        }

        /// <summary>
        /// Linear search of the scene controller's lesson nodes by reference. Nodes with a null
        /// Lesson are skipped, so a null lesson matches nothing and returns null.
        /// </summary>
        private LessonNode GetNodeFromLesson(LessonVO gotoLesson)
        {
            for (int i = 0; i < sceneController.lessonNodes.Count; i++)
            {
                var node = sceneController.lessonNodes[i];
                if (node.Lesson != null && node.Lesson == gotoLesson)
                {
                    return node;
                }
            }

            return null;
        }

        protected override void OnShowComplete()
        {
            LessonNode startLesson = null;

            // The scene controller is looked up again on each show, and the node selection
            // handlers attached here are removed in OnHideStart.
            sceneController = FindFirstObjectByType<IslandSceneController>();

            sceneController.EventNodeSelected += HandleAreaSelected;
            sceneController.EventNodeDeselected += HandleAreaDeselected;
            sceneController.LessonStructure.Initialize(_unit);

            // Looked up after LessonStructure.Initialize(_unit); this is null when the view was
            // opened with a UnitVO.
            startLesson = GetNodeFromLesson(_jumpTo);

            var previousView = StudentModuleProxy.instance.GetPreviousLocation(2);
            if (sceneController.selectedNode != null)
            {
                sceneController.player.FaceCamera(sceneController.cameraController.cameraScene);
            }

            sceneController.Setup(_unit);
            sceneController.OnSceneStart(StudentProgressProxy.instance.IsUnitPassed(_unit));

            if (startLesson != null)
            {
                sceneController.SelectArea(startLesson, true, false, false);
            }

            // The saved world position is restored only when it belongs to this unit, but the flag
            // is cleared either way.
            if (jumpPlayerOnLoadComplete && StudentProxy.instance.CurrentStudent.worldPosition != null)
            {
                if (_unit != null && _unit.unitID == StudentProxy.instance.CurrentStudent.unitID)
                {
                    sceneController.JumpPlayerTo(StudentProxy.instance.CurrentStudent.worldPosition.Value);
                }

                jumpPlayerOnLoadComplete = false;
            }

            // Locks the view and hides its three buttons. Every branch below reaches
            // HandleIntroComplete, which shows them again: directly, through EventIntroComplete,
            // or as UnlockSequence's callback.
            IsLocked = true;

            _buttonMap.gameObject.SetActive(false);
            profileBadge.gameObject.SetActive(false);
            _buttonIslandSelect.gameObject.SetActive(false);

            // && binds before ||, so the intro plays when the unit is unstarted and the island has
            // not been opened yet, or whenever the debug intro flag is on.
            if (!StudentProgressProxy.instance.IsUnitStarted(_unit) && !StudentModuleProxy.instance.HasAlreadyOpenedCurrentIsland || DebugProxy.IsDebugShowIntro)
            {
                sceneController.EventIntroComplete += HandleIntroComplete;
                sceneController.PlayIntro();
            }
            //Came from avatar edit mode
            else if (previousView == typeof(ViewAvatarEditor))
            {
                OpenOverlay<OverlayProfile>(1);
                HandleIntroComplete();
            }
            //Contains lesson that should have unlock animation.
            else if (StudentProgressProxy.instance.FinishedLesson != null)
            {
                // The branch is chosen on FinishedLesson, but the lesson handed to the unlock
                // sequence comes from GetPendingLessonAndClear, and HandleIntroComplete runs when
                // the sequence calls back.
                sceneController.LessonStructure.UnlockSequence(sceneController, StudentProgressProxy.instance.GetPendingLessonAndClear(), HandleIntroComplete);
            }
            else if (sceneController.selectedNode != null)
            {
                OpenOverlay<OverlayActivitySelect>(new ActivitySelectVO(sceneController.selectedNode.Lesson, _focusActivity));
                HandleIntroComplete();
            }

            else
            {
                HandleIntroComplete();
            }

            base.OnShowComplete();
        }

        protected override void OnHideStart()
        {
            // Removing EventIntroComplete is harmless when no intro was played, since removing an
            // absent handler from a C# event does nothing.
            sceneController.OnSceneEnd();

            sceneController.EventNodeSelected -= HandleAreaSelected;
            sceneController.EventNodeDeselected -= HandleAreaDeselected;
            sceneController.EventIntroComplete -= HandleIntroComplete;

            _exiting = true;

            MusicProxy.instance.Stop(0.7f);

            CloseOverlay<OverlayActivitySelect>();

            WaterEffect.enableEffect = true;

            AnalyticsTrackerProxy.instance.SendStopIslandRoamingTiming();
            AnalyticsTrackerProxy.instance.CloseOverlayScreen("Island Roaming");
            OnHideComplete();
        }

        protected void LateUpdate()
        {
            if (DebugConsole.IsVisible)
            {
                return;
            }

            var profileIsOpen = _controller.IsOverlayOpen<OverlayProfile>();
            var showingMap = _controller.IsOverlayOpen<ViewMapScreen>();

            if (!_exiting && sceneController.player != null)
            {
                // An open profile overlay halts a player who is still walking a navigation path.
                if (profileIsOpen && sceneController.player.agent.hasPath)
                {
                    sceneController.StopPlayer();
                }

                // The flag is true whenever any overlay is showing or the view is zoomed out.
                sceneController.OnSceneUpdate(_controller.showingOverlaysCount > 0 || _zoomedOut);
            }

        }

        private void HandleIntroComplete()
        {
            _buttonMap.gameObject.SetActive(true);
            profileBadge.gameObject.SetActive(true);
            _buttonIslandSelect.gameObject.SetActive(true);
            IsLocked = false;

            // Saves the player's position under the unit ID at the end of each start path, so a
            // later UnitVO entry can jump back to it.
            StudentProxy.instance.SaveWorldPosition(_unit.unitID, sceneController.player.transform.position);
        }

        public void SetNextUnitVisibility(bool value)
        {
            nextUnitButtonAnimator.SetBool(visibileAnimatorParameterHash, value);
        }

        private void HandleMapPressedEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Island map");
            ViewControllerProxy.instance.GetViewController().OpenOverlay<ViewMapScreen>(_unit);
        }

        private void HandleZoomActivitySelected(LessonOverview sender, LessonNode area)
        {
            if (area == null)
            {
                GotoIslandSelect();
                return;
            }
            sceneController.JumpPlayerTo(area.transform.position);

            var position = new Vector3(0f, 0f, 0f);
            var rotation = new Quaternion(0f, 0f, 0f, 1f);
            sceneController.cameraController.GetCameraTransform(area, out position, out rotation);

        }

        private void GotoIslandSelect()
        {
            CloseOverlay<OverlayActivitySelect>();
            StudentModuleProxy.instance.LaunchUnits(_unit, false);
        }

        private void HandleEventActivitySelected(OverlayActivitySelect sender, ActivitySetVO activity)
        {
            // Selections are ignored unless the view is fully active, so one that arrives during
            // show or hide launches nothing.
            if (state != UView.ViewState.Active)
            {
                return;
            }

            // Locking and setting _exiting before the launch keeps input and LateUpdate from
            // acting on the scene while the activity loads.
            IsLocked = true;
            _exiting = true;

            MusicProxy.instance.Stop(0.7f);

            AnalyticsTrackerProxy.instance.RegisterButtonClick("Select Activity");
            StudentModuleProxy.instance.LaunchActivity(activity, typeof(ViewActivity), ViewMode.Standard);
        }

        private void HandleEventActivityClosed(OverlayActivitySelect sender, ActivitySetVO activity)
        {
            IsLocked = false;
            sceneController.DeselectArea();
        }

        private void HandleEventHideComplete(ViewController sender, System.Type viewType, ViewDisplayMode mode)
        {
            if (viewType == typeof(OverlayActivitySelect))
            {
                // The overlay is found in the scene by type, which assumes a single
                // OverlayActivitySelect instance. These removals mirror the handlers added in
                // HandleEventShowComplete.
                var overlay = FindFirstObjectByType<OverlayActivitySelect>();
                overlay.EventActivitySelected -= HandleEventActivitySelected;
                overlay.EventClosed -= HandleEventActivityClosed;
            }
            else if (viewType == typeof(OverlayProfile))
            {
                if (StudentProxy.instance.CurrentStudent != null)
                {
                    profileBadge.UpdateProfile(ItemProxy.instance.CraftPoints);
                }
            }
            else if (viewType == typeof(OverlayHardlockMessage))
            {
                sceneController.DeselectArea();
            }
        }

        private void HandleEventShowComplete(ViewController sender, System.Type viewType, ViewDisplayMode mode)
        {
            if (viewType == typeof(OverlayActivitySelect))
            {
                var overlay = FindFirstObjectByType<OverlayActivitySelect>();
                overlay.EventActivitySelected += HandleEventActivitySelected;
                overlay.EventClosed += HandleEventActivityClosed;
            }
        }

        void HandleAreaSelected(LessonNode area)
        {
            if (area == null)
            {
                Debug.LogError("Area is null!");
            }
            else
            {
                // A node picked while the profile overlay is open is deselected at once. The
                // activity overlay is opened only if it is not already open, so repeated
                // selections do not stack it.
                if (_controller.IsOverlayOpen<OverlayProfile>())
                {
                    Debug.LogWarning("Overlay profile is still open !!!!!!");
                    sceneController.DeselectArea();
                }
                else if (!_controller.IsOverlayOpen<OverlayActivitySelect>())
                {
                    OpenOverlay<OverlayActivitySelect>(new ActivitySelectVO(area.Lesson, null));
                }
            }
        }

        void HandleAreaDeselected(LessonNode area)
        {
            if (_controller.IsOverlayOpen<OverlayActivitySelect>())
            {
                CloseOverlay<OverlayActivitySelect>();
            }
        }
    }
}
