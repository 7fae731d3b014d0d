/*
 * Island map overlay for a unit. On show it creates a runtime camera that renders the island from
 * the scene camera's zoom-out point into a texture shown in cameraTexture. It then places lesson
 * node, finish and player icons over that image by projecting their world positions to viewport
 * coordinates, and links them with a line. Selecting a node, or at first the last unlocked lesson,
 * updates the activity text, the highlights and the go button. Go or close plays the outro and
 * closes the overlay; go then selects the chosen lesson's area on the island. Input stays blocked
 * from show until hide completes.
 */
using System.Collections;
using System.Collections.Generic;
using Analytics;
using TORLAVAN.Islands;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using Product_Student;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Debug = UnityEngine.Debug;

namespace TORLAVAN.Student.View
{
    public class ViewMapScreen : AbstractTORLAVANView
    {
        /// <summary>
        /// Animator parameter hash, computed once and used to set the highlight trigger on the
        /// activity text.
        /// </summary>
        public static int HIGHLIGHT = Animator.StringToHash("highlight");

        [SerializeField]
        private GameObject nodeIconPrefab;

        [SerializeField]
        private GameObject finishIconPrefab;

        [SerializeField]
        private GameObject playerIconPrefab;

        [SerializeField]
        private Button buttonClosePrefab;

        [SerializeField]
        private RectTransform buttonCloseRoot;

        [SerializeField]
        private RectTransform mapRect;

        [SerializeField]
        private RawImage cameraTexture;

        [SerializeField]
        private Text headerText;

        [SerializeField]
        private ScreenAnimator screenAnimator;

        [SerializeField]
        private UILineRenderer lineRenderer;

        [SerializeField]
        private Animator textAnimator;

        [SerializeField]
        private Text activityText;

        [SerializeField]
        private Button goButtonLocked;

        [SerializeField]
        private Button goButtonBlue;

        [SerializeField]
        private Button goButtonGreen;

        private Button buttonClose;

        /// <summary>
        /// Keyed by LessonVO, so SelectLesson can highlight the icon whose lesson matches by
        /// reference.
        /// </summary>
        private Dictionary<LessonVO, LessonNodeIcon> nodeIcons = new Dictionary<LessonVO, LessonNodeIcon>();

        private Camera mapCamera;

        private IslandSceneController islandController;

        private UnitVO unit;

        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);
            AnalyticsTrackerProxy.instance.RegisterScreenView("Island Map");

            InputBlockerProxy.instance.RegisterBlocker(this);

            unit = data as UnitVO;
            headerText.text = unit.title;

            islandController = FindFirstObjectByType<IslandSceneController>();
            screenAnimator.PlayIntro(0);
            MakeCloseButton();
            SetRenderTexureForCamera();
            SetCameraZoom();
            
            var root = cameraTexture.transform as RectTransform;

            var points = new List<Vector2>();
            
            SpawnNodes(root, points);
            SpawnFinishIcon(root, unit, points);
            SpawnPlayerIcon(root);

            lineRenderer.SetPoints(points);

            // Passing null makes SelectLesson choose the last unlocked lesson of the unit.
            SelectLesson(null);
        }

        protected override void OnHideComplete()
        {
            base.OnHideComplete();
			InputBlockerProxy.instance.UnregisterBlocker(this);
        }

        protected void OnDestroy()
        {
            if (mapCamera)
            {
                // The camera and its render texture are created at runtime by
                // SetRenderTexureForCamera, so they are destroyed here along with the view.
                Destroy(mapCamera.targetTexture);
                Destroy(mapCamera.gameObject);
            }
        }

        private void MakeCloseButton()
        {
            var parent = buttonCloseRoot;
            var buttonCloseGO = Instantiate(buttonClosePrefab.gameObject, parent);
            buttonClose = buttonCloseGO.GetComponentInChildren<Button>();
            buttonClose.onClick.AddListener(HandleClosePressed);
        }

        private void SetRenderTexureForCamera()
        {
            var gameObject = new GameObject("MapCamera");
            mapCamera = gameObject.AddComponent<Camera>();
            
            var rect = mapRect.rect;
            
            // Texture size follows mapRect in whole pixels, with a 16-bit depth buffer: for
            // example, an 812.5 x 600.4 rect gives 812 x 600.
            var renderTexture = new RenderTexture((int)rect.width, (int)rect.height, 16);
            mapCamera.targetTexture = renderTexture;
            mapCamera.fieldOfView = 40;
            mapCamera.nearClipPlane = 20f;
            cameraTexture.texture = renderTexture;
        }

        private void SetCameraZoom()
        {
            var zoomOutPoint = islandController.cameraController.zoomOutPoint;
            mapCamera.transform.position = zoomOutPoint.target.position;
            mapCamera.transform.rotation = zoomOutPoint.target.rotation;

            var farClipPlane = islandController.cameraController.cameraScene.farClipPlane;
            islandController.cameraController.cameraScene.farClipPlane = farClipPlane;
            mapCamera.gameObject.AddComponent<PerCameraFog>().SetValues(false, Color.black, 1000, 2000); 
        }

        private void SpawnNodes(RectTransform parent, List<Vector2> points)
        {
            var lessonNodes = islandController.lessonNodes;
            for(var i = 0; i < lessonNodes.Count; i++){
                // Nodes without a lesson get no icon and no point on the line.
                if (lessonNodes[i].Lesson != null)
                {
                    var worldPos = lessonNodes[i].transform.position;
                    var instance = GameObject.Instantiate(nodeIconPrefab, parent);
                    var vector = WorldPointToRect(instance, worldPos);
                    // Every point after the first is added twice, so the list reads as consecutive
                    // pairs. Nodes A, B, C give A, B, B, C, C, and SpawnFinishIcon then appends
                    // the finish point to close the last pair.
                    if(points.Count != 0){
                        points.Add(vector);
                    }
                    points.Add(vector);
                    var component = instance.GetComponentInChildren<LessonNodeIcon>();
                    component.Setup(lessonNodes[i].Lesson, SelectLesson);
                    this.nodeIcons.Add(lessonNodes[i].Lesson, component);
                }
            }
        }

        private void SpawnFinishIcon(RectTransform parent, UnitVO unit, List<Vector2> points)
        {
            var instance = GameObject.Instantiate(finishIconPrefab, parent);
            points.Add(WorldPointToRect(instance, islandController.Finish.transform.position));
            instance.GetComponentInChildren<FinishIcon>().Setup(unit, delegate
            {
            });
        }

        private void SpawnPlayerIcon(RectTransform parent)
        {
            var instance = GameObject.Instantiate(playerIconPrefab, parent);
            // Only positions the player icon; its point is not added to the line.
            WorldPointToRect(instance, islandController.player.transform.position);
        }
        
        private Vector2 WorldPointToRect(GameObject gameObject, Vector3 position)
        {
            var rectTransform = gameObject.transform as RectTransform;

            // Viewport coordinates run from 0 to 1 across the camera's view. Since the render
            // texture fills cameraTexture, anchoring both corners at that point places the icon
            // over the world position; for example, (0.5, 0.5) centres it.
            Vector3 viewport = mapCamera.WorldToViewportPoint(position);

            rectTransform.anchorMax = viewport;
            rectTransform.anchorMin = viewport;

            // The implicit conversion to Vector2 drops the depth component.
            return viewport;
        }

        private void SelectFinish()
        {
            CloseOverlay(this);
            islandController.JumpPlayerTo(islandController.Finish.transform.position, true);
        }

        private void SelectLesson(LessonVO lesson)
        {
            // Scans the unit's lessons in order without stopping, so the last unlocked one wins:
            // locked, unlocked, locked selects the second.
            if (lesson == null)
            {
                for (var i = 0; i < unit.lessons.Count; i++)
                {
                    if (!StudentProgressProxy.instance.IsLessonLocked(unit.lessons[i]))
                        lesson = unit.lessons[i];
                }
            }
            // Reached only when no lesson was given and none in the unit is unlocked, or the unit
            // has no lessons; the current highlight and buttons are then left unchanged.
            if (lesson == null)
            {
                Debug.LogWarning(string.Format("No unlocked lesson in this unit id:'{0}'. Stop selecting latest unlocked lesson in the {1}.", unit, this));
            }
            else
            {
                textAnimator.SetTrigger(HIGHLIGHT);
                foreach (var pair in nodeIcons)
                {
                    pair.Value.Highlight(ReferenceEquals(pair.Key, lesson));
                }
                activityText.text = lesson.title;
                // All three go buttons are hidden and the two clickable ones cleared first.
                // Exactly one is shown afterwards, and only the new lesson's handler is attached.
                goButtonLocked.gameObject.SetActive(false);
                goButtonBlue.gameObject.SetActive(false);
                goButtonGreen.gameObject.SetActive(false);
                goButtonGreen.onClick.RemoveAllListeners();
                goButtonBlue.onClick.RemoveAllListeners();
                var lessonIsLocked = StudentProgressProxy.instance.IsLessonLocked(lesson);
                var lessonIsPassed = StudentProgressProxy.instance.IsLessonPassed(lesson, false);
                // A locked lesson shows the locked button with no handler added here. An unlocked
                // one shows green if passed and blue otherwise, both leading to GotoLesson.
                if (lessonIsLocked)
                {
                    goButtonLocked.gameObject.SetActive(true);
                }
                else
                {
                    if (lessonIsPassed)
                    {
                        goButtonGreen.gameObject.SetActive(true);
                        goButtonGreen.onClick.AddListener(() => GotoLesson(lesson));
                    }
                    else
                    {
                        goButtonBlue.gameObject.SetActive(true);
                        goButtonBlue.onClick.AddListener(() => GotoLesson(lesson));
                    }
                }
            }
        }

        private void GotoLesson(LessonVO lesson)
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Island Node MapTeleport");
            StartCoroutine(Close(lesson));
        }

        private void HandleClosePressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Island Map Close");
            StartCoroutine(Close(null));
        }

        private IEnumerator Close(LessonVO lesson)
        {
            // Waits for the outro animation before closing. The lesson area is selected only after
            // CloseOverlay is called, and a null lesson from the close button just closes the map.
            yield return screenAnimator.PlayOutro(0);
            CloseOverlay(this);
            if (lesson != null)
                islandController.SelectArea(lesson, true, true, true);
        }
    }
}
