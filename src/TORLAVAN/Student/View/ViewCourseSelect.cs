/*
 * Shows a carousel of planets, one per student-app subscription, placed along PlanetOffset from
 * PlanetOrigin, with a camera container that glides toward a target position. OnShowStart spawns
 * the planets and snaps the camera onto the current course's subscription. Each Update then
 * applies drag input to the target, smooths the camera toward it, names the nearest planet's
 * course and spins the planets. Releasing a drag, the next and previous buttons, and drag starts
 * near the screen edges all settle the target on the nearest planet. Play locks input and flies
 * toward the planet before reloading with that subscription. OnHideStart destroys the planets and
 * removes the button listeners that OnShowStart added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TORLAVAN.Student.View {

    /// <summary>
    /// Pairs a spawned planet object with its subscription and the world position the camera aims
    /// at.
    /// </summary>
    public class Planet {

        public GameObject PlanetObject;

        public SubscriptionVO Subscription;

        public Vector3 FocusPosition;

    }

    public class ViewCourseSelect : AbstractTORLAVANView {

        [Header("UI")]
        [SerializeField] private Button SettingsButton;
        [SerializeField] private Button CloseButton;
        [SerializeField] private Button PlayButton;

        [SerializeField] private Text CourseNameText;

        [SerializeField] private List<Button> nextButtons = new List<Button>();
        [SerializeField] private List<Button> prevButtons = new List<Button>();

        [Header("Planets")]
        [SerializeField] private List<GameObject> PlanetTemplates;
        [SerializeField] private Vector3 PlanetOrigin;
        [SerializeField] private Vector3 PlanetOffset;
        [SerializeField] private Vector3 PlanetScale;
        [SerializeField] private Vector3 PlanetSlowRotate;

        [Header("Input")]
        [SerializeField] private ScrollRectDragEvents DragEvents;

        [Header("Camera")]
        [SerializeField] private Transform CameraContainer;
        [SerializeField] private float CameraMovementSpeed = 4;

        /// <summary>
        /// Set by Play so that drags stop moving the camera during the fly-in; it is reset only in
        /// OnShowStart.
        /// </summary>
        private bool lockInput = false;

        /// <summary>
        /// Holds recent mouse positions in screen fractions (0 to 1), created with 8 as its size,
        /// for drag deltas and the release push.
        /// </summary>
        private InputBuffer mouseBuffer;
        /// <summary>
        /// Comparing the previous and current drag flags tells apart the first frame of a drag and
        /// the frame after release.
        /// </summary>
        private bool previousDragDown;
        private bool isDragDown;

        private List<Planet> planets;

        /// <summary>
        /// The absolute position is the target, and the smoothed one is what the camera shows; both
        /// are measured from PlanetOrigin.
        /// </summary>
        private Vector3 absoluteCameraPosition;
        private Vector3 smoothedCameraPosition;

        /// <summary>
        /// Rewritten by GetNearestPlanet and read to enable or disable the arrow buttons.
        /// </summary>
        private int currentPlanetIndex = 0;

        public static bool isCourseButtonClicked = false;

        protected override void OnShowStart(object data) {

            mouseBuffer = new InputBuffer(8);

            previousDragDown = false;
            isDragDown = false;
            lockInput = false;

            // Drag state comes from the ScrollRect drag callbacks, not from raw mouse button
            // state.
            DragEvents.onBeginDrag += (PointerEventData p) => { isDragDown = true; };
            DragEvents.onEndDrag += (PointerEventData p) => { isDragDown = false; };

            SettingsButton.onClick.AddListener(OnSettingsButtonClicked);
            CloseButton.onClick.AddListener(OnCloseButtonClicked);
            PlayButton.onClick.AddListener(OnPlayButtonClicked);
            foreach (var nextButton in nextButtons) {
                nextButton.onClick.AddListener(OnNextButtonClicked);
            }
            foreach (var prevButton in prevButtons) {
                prevButton.onClick.AddListener(OnPreviousButtonClicked);
            }

            planets = new List<Planet>();

            absoluteCameraPosition = Vector3.zero;
            smoothedCameraPosition = Vector3.zero;

            // If no subscription matches this one, the camera stays at zero, which is planet 0's
            // position relative to the origin.
            var chosenPlanetSubscription = CourseProxy.instance.CurrentCourse.Subscription;

            // retrieves subscriptions
            List<SubscriptionVO> scs = SubscriptionProxy.instance.GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp);
            
            for (int i = 0; i < scs.Count; i++) {
                var p = SpawnPlanet(i, scs[i]);
                if (chosenPlanetSubscription == scs[i]) {
                    FocusPlanet(p, true);
                    currentPlanetIndex = i;
                }
            }

            // Runs after the loop so the buttons reflect the focused planet's index.
            UpdateButtonsInteractability();
        }

        /// <summary>
        /// Input is processed before smoothing, so a target change shows in the same frame; the
        /// course name follows the target, not the displayed camera.
        /// </summary>
        protected override void Update() {
            base.Update();
            ProcessInput();
            SmoothCameraPosition();
            UpdatePlanetTextName(GetCurrentSelectedSubscription());
            RotatePlanets(PlanetSlowRotate);
        }

        protected override void OnHideStart() {
            base.OnHideStart();
            foreach (var p in planets) {
                Destroy(p.PlanetObject);
            }
            planets.Clear();
            CloseButton.onClick.RemoveListener(OnCloseButtonClicked);
            SettingsButton.onClick.RemoveListener(OnSettingsButtonClicked);
            PlayButton.onClick.RemoveListener(OnPlayButtonClicked);
            foreach (var nextButton in nextButtons) {
                nextButton.onClick.RemoveListener(OnNextButtonClicked);
            }
            foreach (var prevButton in prevButtons) {
                prevButton.onClick.RemoveListener(OnPreviousButtonClicked);
            }
        }

        private Planet SpawnPlanet(int index, SubscriptionVO subscription) {
            if (PlanetTemplates.Count == 0) {
                Debug.LogWarning("PlanetTemplates does not contain any planets!");
                return null;
            }

            // With origin (0,0,0) and offset (10,0,0), index 2 sits at (20,0,0).
            Vector3 planetPos = PlanetOrigin + PlanetOffset * index;

            Planet planet = new Planet();
            // Templates are cycled by how many planets exist so far: with 3 templates, the fourth
            // planet reuses template 0.
            planet.PlanetObject = Instantiate(PlanetTemplates[planets.Count % PlanetTemplates.Count]);
            planet.Subscription = subscription;
            planet.FocusPosition = planetPos;
            planet.PlanetObject.transform.position = planetPos;
            planet.PlanetObject.transform.localScale = PlanetScale;

            planets.Add(planet);
            return planet;
        }

        /// <summary>
        /// Teleport also sets the smoothed position, so the camera jumps instead of gliding.
        /// </summary>
        private void FocusPlanet(Planet planet, bool teleport = false) {
            if (teleport) {
                smoothedCameraPosition = planet.FocusPosition - PlanetOrigin;
            }
            absoluteCameraPosition = planet.FocusPosition - PlanetOrigin;
        }

        private void FocusPlanet(Vector3 position, bool teleport = false) {
            Planet p = GetNearestPlanet(position);
            if (p != null) {
                FocusPlanet(p, teleport);
            }
        }

        /// <summary>
        /// Compares squared distances relative to the origin; the strict less-than keeps the
        /// earlier planet on ties. It also leaves currentPlanetIndex on the winner, and with no
        /// planets it returns null and leaves the index alone.
        /// </summary>
        private Planet GetNearestPlanet(Vector3 position) {
            Planet closestPlanet = null;
            foreach (Planet p in planets) {
                if (closestPlanet == null || (p.FocusPosition - PlanetOrigin - position).sqrMagnitude < (closestPlanet.FocusPosition - PlanetOrigin - position).sqrMagnitude) {
                    closestPlanet = p;
                    currentPlanetIndex = planets.IndexOf(p);
                }
            }
            return closestPlanet;
        }
        private void ProcessInput() {
            if (!lockInput && isDragDown) {
                Vector3 mp = Input.mousePosition;
                // Normalizes the mouse to screen fractions, so the edge zones are the outer 10% on
                // each side.
                Vector3 screenMp = new Vector3(mp.x / Screen.width, mp.y / Screen.height, 0);

                if (!previousDragDown) {
                    // Only on a drag's first frame does pressing in an edge zone step one planet.
                    if (screenMp.x < 0.1f) OnPreviousButtonClicked();
                    if (screenMp.x > 0.9f) OnNextButtonClicked();
                }

                mouseBuffer.Capture(screenMp);
                float mouseXDelta = mouseBuffer.current.x - mouseBuffer.last.x;
                // The camera moves against the mouse: dragging 0.1 of the screen width right with
                // offset x 10 moves the target 1 unit left.
                absoluteCameraPosition.x -= mouseXDelta * PlanetOffset.x;
                previousDragDown = true;
            } else {
                if (previousDragDown) {
                    previousDragDown = false;
                    // On release, PlanetOffset times the buffer's SampleX(4) value is subtracted
                    // before snapping to the nearest planet.
                    float mouseInfluenceSum = mouseBuffer.SampleX(4);
                    FocusPlanet(absoluteCameraPosition - PlanetOffset * mouseInfluenceSum);
                }
                // Cleared on every idle frame so the next drag starts without old samples.
                mouseBuffer.Clear();
            }
        }

        private void SmoothCameraPosition() {
            // The lerp factor is deltaTime × speed: at 60 fps and speed 4, each frame covers about
            // 6.7% of the remaining gap.
            smoothedCameraPosition = Vector3.Lerp(smoothedCameraPosition, absoluteCameraPosition, Time.deltaTime * CameraMovementSpeed);
            CameraContainer.transform.position = smoothedCameraPosition;
        }

        private void RotatePlanets(Vector3 relativeRotation) {
            foreach (Planet p in planets) {
                if (p != null && p.PlanetObject != null) {
                    // Scaled by deltaTime, so PlanetSlowRotate is degrees per second.
                    p.PlanetObject.transform.Rotate(relativeRotation * Time.deltaTime);
                }
            }
        }

        private SubscriptionVO GetCurrentSelectedSubscription() {
            Planet p = GetNearestPlanet(absoluteCameraPosition);
            if (p != null)
                return p.Subscription;
            else
                return null;
        }

        private void UpdatePlanetTextName(SubscriptionVO subscription) {
            if (subscription != null) {
                var bundles = subscription.Bundle;
                // A null or empty Bundle leaves just the space as the text.
                CourseNameText.text = bundles?.FirstOrDefault()?.Stage + " " + bundles?.FirstOrDefault()?.Level;
            }
        }

        /// <summary>
        /// Moves the target halfway toward the nearest planet's focus position, waits 0.5 s, then
        /// activates the subscription; its callback sets the student subscription and forces an app
        /// reload.
        /// </summary>
        private IEnumerator RoutineFlyIntoPlanet(SubscriptionVO subscription) {
            Planet p = GetNearestPlanet(absoluteCameraPosition);
            if (p != null)
                absoluteCameraPosition = (absoluteCameraPosition + p.FocusPosition) / 2;

            yield return new WaitForSeconds(0.5f);

            SubscriptionProxy.instance.SetActiveSubscription(subscription, (bool a) => {
                SubscriptionProxy.instance.SetCurrentStudentSubscription(subscription);
                ApplicationProxy.instance.ForceReloadViewAppLoad();
            });
        }

        private void OnCloseButtonClicked() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Close");
            ChangeLocation<ViewUnits>();
        }

        private void OnSettingsButtonClicked() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Settings");

            // Teachers, including teachers acting as students, get the teacher settings overlay.
            if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
                OpenOverlay<OverlayStudentTeacherSettings>();
            else
                OpenOverlay<OverlayStudentSettings>();
        }

        private void OnPlayButtonClicked() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Play");

            if (GetCurrentSelectedSubscription() != null) {
                // Input is locked before the fly-in, so drags cannot move the target while it
                // runs.
                lockInput = true;
                StartCoroutine(RoutineFlyIntoPlanet(GetCurrentSelectedSubscription()));
            }
        }

        private void OnNextButtonClicked() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Next");
            // Steps the target one offset, then snaps it to the nearest planet, so stepping past
            // the last planet lands back on it.
            FocusPlanet(absoluteCameraPosition = absoluteCameraPosition + PlanetOffset);
            UpdateButtonsInteractability();
        }

        private void OnPreviousButtonClicked() {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Previous");
            FocusPlanet(absoluteCameraPosition = absoluteCameraPosition - PlanetOffset);
            UpdateButtonsInteractability();
        }

        /// <summary>
        /// Previous is enabled only past the first planet and next only before the last; with one
        /// planet, both are disabled.
        /// </summary>
        private void UpdateButtonsInteractability() {
            foreach (var prevButton in prevButtons) {
                prevButton.interactable = currentPlanetIndex > 0;
            }
            foreach (var nextButton in nextButtons) {
                nextButton.interactable = currentPlanetIndex < planets.Count - 1;
            }
        }
    }
}
