/*
 * Builds and runs the unit-selection screen: a horizontal row of island previews, one per unit of
 * the current course, that the student swipes between before playing one. OnCreate wires buttons,
 * the notification badge and the digital-book dropdown. OnShowStart fetches the units, picks the
 * island to start on and calls SetupScene, which spawns the islands, places the camera and focuses
 * the chosen area. Each frame, Update eases the camera container toward _scrollTarget while
 * HandleSwiping moves that target during a drag and snaps it to the nearest island on release.
 * FocusArea is the single place that updates the unit label, the play-button lock state and the
 * pagination from selectedArea.
 */
using Analytics;
using DG.Tweening;
using Opencoding.Console;
using TORLAVAN.Islands;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.Components;
using TORLAVAN.Student.View.Dashboard;
using TORLAVAN.Teacher.Model;
using TORLAVAN.Teacher.View.Dashboard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UView;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Relies on three area fields: selectedArea is the island the camera aims at, currentArea is
    /// the one shown in the label and launched by Play, and _lastFocusArea stops FocusArea from
    /// redoing work for the same island.
    /// </summary>
    public class ViewUnits : AbstractSceneLocationView
	{
        #region PRIVATE_CONSTANTS

        /// <summary>
        /// Converts the release sample from the mouse buffer into a world-space x offset. For
        /// example, a sample of 500 shifts the probe point by 10 units.
        /// </summary>
        private const float kFlickScale = 0.02f;

        #endregion

        #region INSPECTOR_VARIABLES

        [Header("Settings")]
        [SerializeField]
        private float yOffset = 31f;
        [SerializeField]
        private float zOffset = 88f;
        [SerializeField]
        private float nearDistance = 140f;
        [SerializeField]
        private float farDistance = 232f;
        [SerializeField]
        private float islandSpacing = 140f;
        [Header("Components")]

        [SerializeField]
        private GameObject _notificationLoader;
        [SerializeField]
        private Button _buttonActivityResults;
        [SerializeField]
        private Image _imageActivityResultsCountBack;
        [SerializeField]
        private Image _imageActivityResultsColorBack;
        [SerializeField]
        private Sprite _spriteActivityResultsActive;
        [SerializeField]
        private Text _textActivityResultsCount;
        [SerializeField]
        private Button _buttonMap;
        [SerializeField]
        private Button _buttonSettings;
        [SerializeField]
        private Button _buttonPlay;
        [SerializeField]
        private Button buttonCourseSelectionOpenDropdown;
        [SerializeField]
        private Button buttonDigitalBookOpenDropdown;
        [SerializeField]
        private UnitLabel _unitLabel;
        [SerializeField]
        private Text _courseLabel;
        [SerializeField]
        private GameObject courseSelectionContainer;
        [SerializeField]
        private GameObject dropdownCourseSelection;
        [SerializeField]
        private Button buttonAddACourse;
        [SerializeField]
        private Button buttonCourseSelect;
        [SerializeField]
        private GameObject digitalBookContainer;
        [SerializeField]
        private GameObject dropdownDigitalBook;
        [SerializeField]
        private GameObject dropdownDigitalBookButtonPrefab;
        [SerializeField]
        private RectTransform dropdownButtonArea;
        [SerializeField]
        private ScreenAnimator screenAnimator;
        [SerializeField]
        private PaginationControls paginationControls;
        [SerializeField]
        private AnimationCurve introCameraRideInCurve;
        [Header("Prefabs")]

        [SerializeField]
        private ProfileBadge _profilePrefab;
        [SerializeField]
        private RectTransform _profileContainer;

        [Header("Dragging")]
        [SerializeField]
        private ScrollRectDragEvents dragEvents;
        #endregion

        #region PRIVATE_VARIABLES
        private ProfileBadge _profile;
        private Transform _containerCamera;
        private bool _mouseDown;
        /// <summary>
        /// Constructed with 8 in OnCreate; cleared when a drag starts and fed one mouse position
        /// per dragging frame.
        /// </summary>
        private InputBuffer _mouseBuffer;
        private Vector3 _mouseStart;
        /// <summary>
        /// World position the camera container eases toward in ManageCameraPosition; every swipe or
        /// flick only changes this target.
        /// </summary>
        private Vector3 _scrollTarget;

        private List<UnitArea> allUnitAreas;
        private UnitArea currentArea;
        private UnitArea selectedArea;
        private UnitArea _lastFocusArea;

        private PreviewIslandsOffsetter offsetter;
        private ViewUnitsLockManager lockManager;
        /// <summary>
        /// Evaluates to -1 while currentArea is null, for example right after a swipe is cancelled.
        /// </summary>
        private int CurrentAreaIndex => allUnitAreas.IndexOf(currentArea);

        /// <summary>
        /// Set and cleared by the ScrollRectDragEvents lambdas registered in OnCreate;
        /// HandleSwiping reads it every frame.
        /// </summary>
        private bool IsDragDown { get; set; } = false;
        #endregion


        #region WORK_IN_PROGRESS
        /// <summary>
        /// Set as NotificationProxy.onLoadNotificationComplete in OnCreate. It switches the button
        /// to the active sprite when any notification exists and reveals the count badge only when
        /// unread is above zero. It never hides either of them again.
        /// </summary>
        private void ShowNotificationCount(List<NotificationVO> notification, int unreadNotificationCount)
        {
            if (notification.Count > 0)
            {
                _imageActivityResultsColorBack.sprite = _spriteActivityResultsActive;
            }
            if (unreadNotificationCount > 0)
            {
                _imageActivityResultsCountBack.gameObject.SetActive(true);
                _textActivityResultsCount.text = unreadNotificationCount.ToString();
            }
        }

        private void HandleActivityResultButtonClick()
        {
            // Navigation happens only for a non-empty list, and the list is passed as the new
            // location's data.
            var notification = NotificationProxy.instance.GetNotificationList();
            if (notification.Count > 0)
            {
                ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewActivityTeacherMarkResults>(notification);

                // The analytics click is recorded only when something is unread, and it is counted
                // after the location change has been requested.
                var unreadNotificationCount = NotificationProxy.GetUnreadNotificationCount(notification);
                if (unreadNotificationCount > 0)
                {
                    AnalyticsTrackerProxy.instance.RegisterButtonClick("Notification Centre");
                }
            }
        }
        #endregion //WORK_PROGRESS


        #region PROTECTED_METHODS

        /// <summary>
        /// Runs once per view instance, before any show. The activity-results button is enabled
        /// only for a non-test student who is a student user with classes, whose current class
        /// exists with an id not containing "dummy", and who is not a teacher-as-student. Every
        /// other branch hides it.
        /// </summary>
        protected override void OnCreate()
        {
            _mouseBuffer = new InputBuffer(8);

            if(!StudentProxy.instance.CurrentStudent.IsTestStudent)
            { 
                // The badge is created only for non-test students, so _profile stays null
                // otherwise and later UpdateProfile calls are guarded by that null check.
                _profile = Instantiate(_profilePrefab.gameObject, _profileContainer).GetComponentInChildren<ProfileBadge>();
                _profile.Setup();

                if (UserProxy.instance.IsStudent && ClassProxy.instance.HasClasses(true))
                {
                    if (ClassProxy.instance.CurrentClass != null)
                    {
                        if (!ClassProxy.instance.CurrentClass.ClassId.Contains("dummy") && !UserProxy.instance.IsTeacherAsStudent)
                        {
                            // Assigned with `=`, replacing any earlier handler; OnHideStart
                            // removes it again with `-=`.
                            NotificationProxy.onLoadNotificationComplete = ShowNotificationCount;
                            _buttonActivityResults.gameObject.SetActive(true);
                            _buttonActivityResults.onClick.AddListener(HandleActivityResultButtonClick);

                        }
                        else
                        {
                            _buttonActivityResults.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        _buttonActivityResults.gameObject.SetActive(false);
                    }
                }
                else
                {
                    _buttonActivityResults.gameObject.SetActive(false);
                }
            }
            else
            {
                _buttonActivityResults.gameObject.SetActive(false);
                Debug.LogWarning("ProfileBadge disabled for teachers");
            }

            // The count badge always starts hidden, whatever branch ran above;
            // ShowNotificationCount is the only code here that turns it on.
            _imageActivityResultsCountBack.gameObject.SetActive(false);


            _buttonPlay.onClick.AddListener(HandlePlayPressedEvent);
            _buttonMap.onClick.AddListener(HandleMapPressedEvent);
            _buttonSettings.onClick.AddListener(HandleSettingsPressedEvent);

            buttonAddACourse.onClick.AddListener(HandleAddACoursePressedEvent);
            buttonCourseSelect.onClick.AddListener(HandleCourseSelectPressedEvent);

            _controller.EventHideComplete += HandleEventHideComplete;

            paginationControls.OnNextPageClicked += OnPageChanged;
            paginationControls.OnPrevPageClicked += OnPageChanged;

            // The drag flag is the only link between the ScrollRect drag events and the per-frame
            // swipe logic.
            dragEvents.onBeginDrag += p => IsDragDown = true;
            dragEvents.onEndDrag += p => IsDragDown = false;

            lockManager = GetComponentInChildren<ViewUnitsLockManager>();

            ///curent course belongs to student account
            SubscriptionVO courseBundle = SubscriptionProxy.instance.GetCurrentStudentSubscription();

            if (courseBundle != null)
            {
                // Uses Stage and Level of the first bundle entry. If the bundle or the entry is
                // null, the null-conditional parts add nothing, leaving just the separating space.
                if (_courseLabel != null)
                    _courseLabel.text = courseBundle.Bundle?.FirstOrDefault()?.Stage + " " + courseBundle.Bundle?.FirstOrDefault()?.Level;
            }

            buttonCourseSelectionOpenDropdown.onClick.AddListener(HandleCourseSelect);
            dropdownCourseSelection.SetActive(false);

            if (UserProxy.instance.IsTeacherAsStudent)
            {
                digitalBookContainer.SetActive(false);
                courseSelectionContainer.SetActive(false);
            }
            else
            {
                List<SubscriptionVO> digitalBookSubscriptions = new List<SubscriptionVO>(
                    SubscriptionProxy.instance.GetCurrentClassSubscriptions(SubscriptionVO.SubscriptionType.DigitalBook));
                if (digitalBookSubscriptions.Count > 0)
                {
                    // Sorts descending by FancyUIName because b is compared to a, so names later
                    // in sort order appear first in the dropdown.
                    digitalBookSubscriptions.Sort((SubscriptionVO a, SubscriptionVO b) =>
                    {
                        return b.FancyUIName.CompareTo(a.FancyUIName);
                    });

                    buttonDigitalBookOpenDropdown.onClick.AddListener(HandleBookPressed);

                    for (int i = 0; i < digitalBookSubscriptions.Count; i++)
                    {
                        // A fresh local on each pass, so each button's click lambda captures its
                        // own subscription rather than the last one.
                        SubscriptionVO subscription = digitalBookSubscriptions[i];
                        Debug.Log("GO: " + subscription.FancyUIName);
                        GameObject girlFromGameObject = Instantiate(dropdownDigitalBookButtonPrefab, dropdownButtonArea, false);

                        girlFromGameObject.GetComponentInChildren<Button>().onClick.AddListener(() =>
                        {
                            Debug.Log("START: " + subscription.FancyUIName);
                            // The location changes only from inside the callback, after
                            // SetActiveSubscription reports back; the bool it passes is ignored.
                            SubscriptionProxy.instance.SetActiveSubscription(subscription, (bool a) =>
                            {
                                ChangeLocation<ViewLessonPlansStudent>();
                            });
                        });

                        Text buttonText = girlFromGameObject.GetComponentInChildren<Text>();
                        buttonText.text = subscription.FancyUIName;
                    }
                    dropdownDigitalBook.SetActive(false);
                }
                else
                {
                    digitalBookContainer.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Plays music and logs the course, then decides the starting island. The student's stored
        /// unitID is used first, but a UnitVO passed as show data overrides it. Pagination is sized
        /// to the unit count and set from CurrentAreaIndex, which FocusArea has already set inside
        /// SetupScene.
        /// </summary>
        protected override void OnShowStart(object data)
        {
            Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Unit Selection");
            MusicProxy.instance.Play("unitSelect", "Music", -1f, 0f, true);

            Debug.Log("Getting units for course: " + CourseProxy.instance.CurrentCourse.Series + " type: " + CourseProxy.instance.CurrentCourse.ProjectType);
            var units = CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse);

            if (_profile != null)
            {
                _profile.UpdateProfile(ItemProxy.instance.CraftPoints);
            }

            IsLocked = false;

            // Coming back from the avatar editor reopens the profile overlay on top of this
            // screen.
            if (_controller.lastLocation == typeof(ViewAvatarEditor))
                OpenOverlay<OverlayProfile>(1);

            UnitVO lastVisited = null;

            lastVisited = FindLastVisitedIsland(units);

            if (data is UnitVO)
                lastVisited = data as UnitVO;

            SetupScene(data, units, lastVisited);

            paginationControls.SetTotalPages(units.Count);
            paginationControls.SetPage(CurrentAreaIndex, true);

            screenAnimator.PlayIntro();
        }

        /// <summary>
        /// Also called directly at the end of SetupScene. Notifications are cleared and reloaded
        /// only for real students (not teacher-as-student) whose current class id does not contain
        /// "dummy".
        /// </summary>
        protected override void OnShowComplete()
        {
            base.OnShowComplete();
            if (UserProxy.instance.IsStudent && !UserProxy.instance.IsTeacherAsStudent)
            {
                if (ClassProxy.instance.CurrentClass != null)
                {
                    if (!ClassProxy.instance.CurrentClass.ClassId.Contains("dummy") )
                    {
                        NotificationProxy.instance.ClearNotifications();
                        // IsSolrarelPlatformUser skips loading, leaving the list empty.
                        if(!EndpointProxy.IsSolrarelPlatformUser)
                        NotificationProxy.instance.LoadNotification(true, _notificationLoader);
                    }
                }
            }
            Debug.Log(CurrentAreaIndex);
        }

        /// <summary>
        /// Unsubscribes the notification and pagination handlers before the hide animation so no
        /// page change or badge update arrives mid-hide.
        /// </summary>
        protected override void OnHideStart()
        {
            NotificationProxy.onLoadNotificationComplete -= ShowNotificationCount;
            paginationControls.OnNextPageClicked -= OnPageChanged;
            paginationControls.OnPrevPageClicked -= OnPageChanged;
            StartCoroutine(PlayHide());
        }

        /// <summary>
        /// Fades the music over 0.5 s, waits on the screen animator's PlayIntro(0.0f) routine, and
        /// only then reports the hide as complete.
        /// </summary>
        private IEnumerator PlayHide()
        {
            MusicProxy.instance.Stop(0.5f);
            yield return screenAnimator.PlayIntro(0.0f);

            OnHideComplete();
        }

        /// <summary>
        /// The island previews are instantiated at scene root in SpawnPreviewIslands, so they are
        /// destroyed here explicitly; null entries are skipped.
        /// </summary>
        public override void DestroyView()
        {
            _controller.EventHideComplete -= HandleEventHideComplete;

            foreach (var area in allUnitAreas)
            {
                if (area != null)
                {
                    Destroy(area.gameObject);
                }
            }

            allUnitAreas.Clear();
            base.DestroyView();
        }
        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// The page number is used directly as an index into allUnitAreas, matching
        /// SetTotalPages(units.Count) in OnShowStart.
        /// </summary>
        private void OnPageChanged(int page)
        {
            var area = allUnitAreas[page];
            FlickToArea(area);
        }

        /// <summary>
        /// Matches units by unitID against the current student's stored unitID and returns the
        /// first match. It returns null when there is no student, the id is empty, or nothing
        /// matches.
        /// </summary>
        public static UnitVO FindLastVisitedIsland(IList<UnitVO> unitVOs)
        {
            StudentVO student = StudentProxy.instance.CurrentStudent;

            if (student != null && !string.IsNullOrEmpty(student.unitID))
            {
                foreach (var unitVO in unitVOs)
                {
                    if (unitVO.unitID == student.unitID)
                    {
                        return unitVO;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the camera and its container by the names "CameraUnits" and "ContainerCamera",
        /// rebuilds allUnitAreas, and hands the list to the lock manager. The spawned islands must
        /// exist before the offsetter and lockManager.Initialize receive them. The container's
        /// starting rotation is captured first and restored by SetupCamera.
        /// </summary>
        private void SetupScene(object data, IList<UnitVO> units, UnitVO lastVisited = null)
        {
            Camera camera = GameObject.Find("CameraUnits").GetComponent<Camera>();
            _containerCamera = GameObject.Find("ContainerCamera").transform;

            Quaternion startRotation = _containerCamera.localRotation;

            allUnitAreas = new List<UnitArea>();

            SpawnPreviewIslands(units, farDistance, islandSpacing);

            lockManager.Initialize(allUnitAreas);

            if (lastVisited != null)
            {
                // Compares each area's Unit to lastVisited with ==; if several areas match, the
                // last one wins.
                foreach (var area in allUnitAreas)
                {
                    if (area.Unit == lastVisited)
                    {
                        selectedArea = area;
                    }
                }
            }

            // Move each island based on zoom
            offsetter = new PreviewIslandsOffsetter(
                camera,
                allUnitAreas.Select(x => x.gameObject).ToList(),
                islandSpacing,
                nearDistance,
                farDistance);

            // Set first area as selected if we didn't get a last visited island
            if (selectedArea == null && allUnitAreas != null && allUnitAreas.Count > 0)
            {
                selectedArea = allUnitAreas[0];
            }

            // The camera is placed before FocusArea so the label and pagination match the island
            // already in view.
            SetupCamera(startRotation);
            FocusArea();

            if (_profile != null)
            {
                _profile.UpdateProfile(ItemProxy.instance.CraftPoints);
            }

            OnShowComplete();
        }

        /// <summary>
        /// Lays islands along x at y 32 and z = distance, each facing -z, and chains them through
        /// Previous/Next for swiping. Spacing is scaled by the screen aspect divided by 1.3333334.
        /// For example, 1920x1080 gives 1.7778 / 1.3333 ≈ 1.333, so spacing 140 becomes about 186.7
        /// and island 2 sits at x ≈ 373.3.
        /// </summary>
        private List<UnitArea> SpawnPreviewIslands(IList<UnitVO> units, float distance, float spacing)
        {
            UnitArea prev = null;
            float aspect = 1.3333334f;
            float screenAspect = (float)Screen.width / (float)Screen.height / aspect;

            float adjustedIslandSpacing = spacing * screenAspect;

            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                // The prefab is resolved from the unit's assetID through DataProxy, then loaded by
                // asset name from Resources.
                var unitInstance = Instantiate(Resources.Load(DataProxy.instance.GetIslandAsset(unit.assetID).islandPreviewPrefab.assetName) as GameObject);
                var unitArea = unitInstance.GetComponent<UnitArea>();

                unitArea.Setup(unit);

                unitArea.Previous = prev;

                if (prev != null)
                {
                    prev.Next = unitArea;
                }

                prev = unitArea;

                allUnitAreas.Add(unitArea);

                var position = new Vector3(i * adjustedIslandSpacing, 32f, distance);
                unitArea.transform.position = position;
                unitArea.transform.forward = -Vector3.forward;
            }

            return allUnitAreas;
        }

        //ACTIONS:

        private void HandleAddACoursePressedEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Add a course");
            ViewControllerProxy.instance.GetViewController().OpenOverlay(typeof(OverlayStudentSettings), new StudentSettingsData("Toggle_My_Courses", false));
        }

        private void HandleCourseSelectPressedEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Change Course");
            ChangeLocation<ViewCourseSelect>();
        }

        /// <summary>
        /// After the profile overlay hides, it refreshes craft points and redraws the current unit
        /// label. After any other view hides, it retries FocusArea, which may have returned early
        /// while the label was showing.
        /// </summary>
        private void HandleEventHideComplete(UView.ViewController sender, Type viewName, ViewDisplayMode mode)
        {
            if (viewName == typeof(OverlayProfile))
            {
                if (StudentProxy.instance.CurrentStudent != null)
                {
                    if (_profile != null)
                    {
                        _profile.UpdateProfile(ItemProxy.instance.CraftPoints);
                    }

                    _unitLabel.ShowUnit(_unitLabel.unit);
                }
            }
            else
            {
                FocusArea();
            }
        }

        /// <summary>
        /// Puts the container straight on the selected island plus the y/z offsets and sets
        /// _scrollTarget to the same point, so the first frames do not ease in from elsewhere. It
        /// does nothing when no area was selected, for example with zero units.
        /// </summary>
        private void SetupCamera(Quaternion startRotation)
        {
            if (selectedArea == null)
            {
                return;
            }

            Vector3 position = selectedArea.transform.position;
            position.y += yOffset;
            position.z += zOffset;

            _scrollTarget = position;
            _containerCamera.position = position;
            _containerCamera.localRotation = startRotation;
        }

        /// <summary>
        /// The offsetter update runs before the camera moves and before swipe input is read, on
        /// every frame.
        /// </summary>
        protected void Update()
        {
            offsetter.Update();

            ManageCameraPosition();
            HandleSwiping();
        }

        /// <summary>
        /// Does nothing while IsLocked is set, for example during PlayOutro or TweenCamera. The
        /// first dragging frame records the start point and resets the target to the container's
        /// current position.
        /// </summary>
        private void HandleSwiping()
        {
            if (IsLocked)
            {
                return;
            }

            if (IsDragDown)
            {
                var mousePosition = Input.mousePosition;

                if (!_mouseDown)
                {
                    _mouseDown = true;
                    _mouseBuffer.Clear();
                    _mouseStart = mousePosition;
                    _scrollTarget = _containerCamera.position;
                }

                //  InputBuffer position
                _mouseBuffer.Capture(mousePosition);

                // move the camera as we're dragging
                // toward a nearby area
                float screenWidth = DisplayProxy.instance.ScreenCamera.pixelWidth * 0.5f;
                // Swipe progress is the horizontal drag divided by half the screen-camera width.
                // For example, with a 1000 px width, dragging from x 600 to 400 gives -200/500 =
                // -0.4: the blend goes toward Next and the target moves 40% of the way there.
                float swipeTotal = (_mouseBuffer.current.x - _mouseStart.x) / screenWidth;

                // A leftward drag (negative) blends toward Next, a rightward one toward Previous,
                // and zero blends nowhere. The magnitude is clamped to 0..1 on the next line.
                UnitArea blend = swipeTotal < 0 ? selectedArea.Next : swipeTotal > 0 ? selectedArea.Previous : null;
                swipeTotal = Mathf.Clamp01(swipeTotal < 0 ? Mathf.Abs(swipeTotal) : swipeTotal);

                if (blend != null)
                {
                    _scrollTarget = Vector3.Lerp(
                        selectedArea.transform.position,
                        blend.transform.position,
                        swipeTotal);

                    _scrollTarget.y += yOffset;
                    _scrollTarget.z += zOffset;
                }

                // when swiping away from a given area beyond
                // a maximum, cancel the swipe to avoid weird
                // in-between overview when turning back.
                if (blend != null && currentArea != null)
                {
                    // Once the drag exceeds 100 px, currentArea and _lastFocusArea are cleared.
                    // This disables Play until the flick lands, and it lets FocusArea run again
                    // even if the flick returns to the same island. _scrollTarget has already been
                    // updated for this frame.
                    if (Mathf.Abs(_mouseStart.x - mousePosition.x) > 100f)
                    {
                        currentArea = null;
                        _lastFocusArea = null;
                        return;
                    }
                }
            }
            else if (_mouseDown)
            {
                // mouse up
                var flickAmount = _mouseBuffer.SampleX(4) * kFlickScale;
                // On release the probe point is the current target shifted by the flick amount,
                // and the nearest nearby island becomes the destination.
                var target = ClosestArea(_scrollTarget + new Vector3(flickAmount, 0f, 0f));
                FlickToArea(target);
            }
        }

        /// <summary>
        /// Moves a fraction Time.deltaTime * 5 of the remaining distance each frame. At 60 fps that
        /// is about 8%, giving an ease-out. The container's z is pinned to 0 whatever
        /// _scrollTarget.z holds.
        /// </summary>
        private void ManageCameraPosition()
        {
            if (_containerCamera != null)
            {
                var containerPosition = Vector3.Lerp(
                    _containerCamera.position,
                    _scrollTarget,
                    Time.deltaTime * 5f);
                containerPosition.z = 0;
                _containerCamera.position = containerPosition;
            }
        }

        /// <summary>
        /// Snaps the target to the island plus the offsets, ends the current drag by clearing
        /// _mouseDown, and makes the island the selection before focusing it.
        /// </summary>
        private void FlickToArea(UnitArea area)
        {
            Vector3 position = area.transform.position;
            _scrollTarget.x = position.x;
            _scrollTarget.y = position.y + yOffset;
            _scrollTarget.z = position.z + zOffset;
            _mouseDown = false;

            selectedArea = area;

            FocusArea(swipe: true);
        }

        /// <summary>
        /// It skips the update while the unit label is showing, and also when the selection is the
        /// island already focused.
        /// </summary>
        private void FocusArea(bool swipe = false)
        {
            if (_unitLabel.IsShowing)
            {
                return;
            }

            // already focusing on this area
            if (_lastFocusArea == selectedArea)
            {
                return;
            }


            currentArea = selectedArea;
            _lastFocusArea = selectedArea;
            _unitLabel.ShowUnit(currentArea.Unit);

            // The play-button state is delegated to the lock manager for each newly focused area.
            lockManager.HandlePlayButtonState(currentArea);

            paginationControls.SetPage(CurrentAreaIndex, true);
        }

        //ACTIONS:

        private void HandlePlayPressedEvent()
        {
            // Any pending lesson is cleared on every press, even when no area is focused and
            // nothing is launched.
            StudentProgressProxy.instance.GetPendingLessonAndClear();

            if (currentArea != null)
            {
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Play Unit");
                StartCoroutine(PlayOutro());
            }
        }

        private void HandleCourseSelect()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Course dropdown");
            // The course and book dropdowns are exclusive toggles: opening one closes the other,
            // and closing one leaves the other as it is.
            dropdownCourseSelection.SetActive(!dropdownCourseSelection.activeInHierarchy);

            if (dropdownCourseSelection.activeInHierarchy)
            {
                if (dropdownDigitalBook != null)
                {
                    dropdownDigitalBook.SetActive(false);
                }
            }
        }

        private void HandleBookPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Book dropdown");
            dropdownDigitalBook.SetActive(!dropdownDigitalBook.activeInHierarchy);

            if (dropdownDigitalBook.activeInHierarchy)
            {
                if (dropdownCourseSelection != null)
                {
                    dropdownCourseSelection.SetActive(false);
                }
            }
        }

        private void HandleMapPressedEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Units Map");
            OpenOverlay<ViewUnitOverview>();
        }

        private void HandleSettingsPressedEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Settings");
            // Teachers and teachers acting as students get the teacher variant of the settings
            // overlay; everyone else gets the student one.
            if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
            {
                OpenOverlay<OverlayStudentTeacherSettings>();
            }
            else
            {
                OpenOverlay<OverlayStudentSettings>();
            }
        }

        /// <summary>
        /// Only sets selectedArea; the camera and label change only when something later calls
        /// FocusArea or FlickToArea.
        /// </summary>
        private void HandleEventUnitSelected(UnitOverview sender, UnitArea area)
        {
            selectedArea = area;
        }

        /// <summary>
        /// Searches only the selected island and its two neighbours. For example, selected index 3
        /// checks 2..4, index 0 checks 0..1, and the last of five checks 3..4. With no selection it
        /// scans the whole list. Ties keep the earlier island, and selectedArea is returned if
        /// nothing was checked.
        /// </summary>
        private UnitArea ClosestArea(Vector3 position)
        {
            UnitArea closest = null;
            float distance = float.MaxValue;

            int start = selectedArea != null ? allUnitAreas.IndexOf(selectedArea) - 1 : 0;
            int end = selectedArea != null ? start + 3 : allUnitAreas.Count;

            start = Mathf.Clamp(start, 0, allUnitAreas.Count - 1);
            end = Mathf.Clamp(end, 0, allUnitAreas.Count);

            for (int i = start; i < end; i++)
            {
                var area = allUnitAreas[i];
                float delta = Mathf.Abs(area.transform.position.x - position.x);

                if (delta < distance)
                {
                    distance = delta;
                    closest = area;
                }
            }

            return closest != null ? closest : selectedArea;
        }

        #endregion

        #region CAMERA

        /// <summary>
        /// Disables Play and locks swiping, waits 0.2 s, then rides the camera over 1 s to just
        /// above and in front of the island along introCameraRideInCurve. LaunchIsland is called
        /// right after the ride starts, without waiting for it to finish.
        /// </summary>
        private IEnumerator PlayOutro()
        {
            _buttonPlay.interactable = false;
            IsLocked = true;
            yield return new WaitForSeconds(0.2f);

            var position = currentArea.transform.position;
            position.y += 2;
            position.z -= 2;

            TweenCamera(_containerCamera, 1, _containerCamera.position, position, introCameraRideInCurve);
            StudentModuleProxy.instance.LaunchIsland(currentArea.Unit);

            MusicProxy.instance.Stop(0.5f);
        }

        /// <summary>
        /// Casts a ray through the viewport centre onto the plane through target with the given
        /// normal, and returns transformTarget shifted by the gap between target and the hit point.
        /// It returns the unchanged position when the ray misses the plane.
        /// </summary>
        protected Vector3 CenterCameraPosition(Vector3 target, Camera cam, Transform transformTarget, Vector3 planeNormal)
        {
            float distance;
            Plane plane = new Plane(planeNormal, target);
            Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f));
            if (plane.Raycast(ray, out distance))
            {
                Vector3 worldPos = ray.GetPoint(distance);

                Vector3 camOffset = target - worldPos;

                return transformTarget.position + camOffset;
            }

            return transformTarget.position;
        }

        /// <summary>
        /// Locks swiping and kills any DOTween tweens on the target before starting the
        /// coroutine-driven move.
        /// </summary>
        protected void TweenCamera(Transform target, float time, Vector3 start, Vector3 end, AnimationCurve animationCurve)
        {
            IsLocked = true;

            DG.Tweening.DOTween.Kill(target, false);

            StartCoroutine(DoTweenCamera(target, time, start, end, animationCurve));
        }

        /// <summary>
        /// Alpha runs from 0 to 1 by InverseLerp over the time span and is reshaped by the curve
        /// when one is given. The last line snaps to the end position, so a time of 0 skips the
        /// loop and jumps there immediately.
        /// </summary>
        private IEnumerator DoTweenCamera(Transform target, float time, Vector3 startPosition, Vector3 endPosition, AnimationCurve animationCurve = null)
        {
            float startTime = Time.time;
            float now = Time.time;
            float endTime = Time.time + time;
            float alpha = 0f;

            target.position = startPosition;

            while (now < endTime)
            {
                alpha = Mathf.InverseLerp(startTime, endTime, now);

                float evaluated = animationCurve != null ? animationCurve.Evaluate(alpha) : alpha;

                Vector3 position = Vector3.Lerp(startPosition, endPosition, evaluated);
                target.position = position;

                now = Time.time;
                yield return null;
            }

            target.position = endPosition;
        }

        private void HandleCameraTweenComplete()
        {
            IsLocked = false;
        }

        #endregion

        #region GETTERS/SETTERS
        /// <summary>
        /// Returns -1 for an area that is not in allUnitAreas, including null.
        /// </summary>
        private int GetUnitAreaIndex(UnitArea area)
        {
            return allUnitAreas.IndexOf(area);
        }
        #endregion
    }
}
