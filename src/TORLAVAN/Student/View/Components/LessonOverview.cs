/*
 * Map overlay that places one clickable LessonPoint over each lesson node and each exit in the
 * scene, and reports clicks through EventActivitySelected. Setup rebuilds the points and
 * subscribes to resolution changes. Show positions each point by projecting its world target
 * through the world camera into GUI space, then pops the points in one by one. Hide shrinks them
 * and deactivates the overlay. Layout runs again on a resolution change while the overlay is
 * showing.
 */
namespace TORLAVAN.Student.View.Components
{
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using TORLAVAN.Islands;
    using TORLAVAN.Model;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;

    public class LessonOverview : MonoBehaviour
    {
        public delegate void LessonOverviewEvent(LessonOverview sender, LessonNode area);

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Transform _containerMap                 = default;

        [Header("Prefabs")]
        [SerializeField]
        private LessonPoint _prefabLessonPoint          = default;

        [SerializeField]
        private Camera _cameraGUI                       = default;
        #endregion

        #region Public Variables
        public event LessonOverviewEvent EventActivitySelected;
        public bool IsShowing {get; private set; }
        #endregion

        #region Private Variables
        private Camera _cameraWorld                     = default;
        private Transform _cameraTarget                 = default;
        private List<LessonPoint> _points               = default;
        #endregion

        #region Public Functions
        public void Setup(UnitVO unit, List<LessonNode> areas, Camera cameraWorld, Camera cameraGUI, Transform cameraTarget)
        {
            // Destroy is deferred to the end of the frame, so old children still exist while the
            // new points are created.
            foreach(Transform child in _containerMap)
            {
                Destroy(child.gameObject);
            }

            IsShowing = false;

            _cameraTarget                               = cameraTarget;
            _cameraWorld                                = cameraWorld;

            _points                                     = new List<LessonPoint>();
            gameObject.SetActive(false);

            // Numbering counts only nodes with a lesson, so skipped nodes leave no gaps: lesson
            // nodes at list positions 1 and 3 are numbered 1 and 2.
            int index = 1;

            foreach(var area in areas)
            {
                if(area.Lesson != null)
                {
                    var point                           = Instantiate(_prefabLessonPoint, _containerMap, false);
                    point.Setup(area, index);
                    point.button.onClick.AddListener(() => { HandleButtonPressedEvent(point); });

                    _points.Add(point);
                    index++;
                }
            }

            foreach(var exit in FindObjectsByType<ExitArea>(FindObjectsSortMode.None))
            {
                var point                           = Instantiate(_prefabLessonPoint, _containerMap, false);
                point.Setup(exit, unit);
                point.button.onClick.AddListener(() => { HandleButtonPressedEvent(point); });
                // A start exit goes to the front when lesson points exist; otherwise it is
                // appended. With three lessons, a start exit and an end exit, the order is start,
                // 1, 2, 3, end. FindObjectsSortMode.None returns the exits in no set order.
                if (exit.IsStart && _points.Count > 0)
                {
                    _points.Insert(0, point);
                }
                else
                {
                    _points.Add(point);
                }
            }
            
            DisplayProxy.instance.EventResolutionChanged += HandleResolutionChanged;
        }
        protected void OnDestroy()
        {
            if (DisplayProxy.instance != null)
            {
                DisplayProxy.instance.EventResolutionChanged -= HandleResolutionChanged;
            }
        }
        #endregion

        private void HandleButtonPressedEvent(LessonPoint point)
        {
            // Exit points never set area, so for them listeners receive null.
            if(EventActivitySelected != null)
            {
                EventActivitySelected(this, point.area);
            }
        }

        #region Show/Hide
        public void Show()
        {
            IsShowing = true;
            gameObject.SetActive(true);
            // The map stays hidden while Layout positions the points and during the 0.8 second
            // wait.
            _containerMap.gameObject.SetActive(false);
            Layout();

            // Stopping coroutines cancels a pending _Hide that would otherwise deactivate the
            // overlay after this Show.
            StopAllCoroutines();
            StartCoroutine(RoutineShow());
        }

        private IEnumerator RoutineShow()
        {
            yield return new WaitForSeconds(0.8f);
            _containerMap.gameObject.SetActive(true);

            for(int i = 0, iC = _points.Count; i < iC; ++i)
            {
                // Point i waits 0.08 * i seconds, so the fifth point starts 0.32 seconds after the
                // first.
                _points[i].Show(0.08f * i);
            }
        }

        public void Hide()
        {
            IsShowing = false;
            StopAllCoroutines();
            StartCoroutine(_Hide());
        }

        private IEnumerator _Hide()
        {
            for(int i = 0, iC = _points.Count; i < iC; ++i)
            {
                _points[i].Hide();
            }

            // 0.3 seconds matches the shrink duration in LessonPoint.Hide.
            yield return new WaitForSeconds(0.3f);
            _containerMap.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
        #endregion

        #region Private Functions
        private void Layout()
        {
            // The world camera takes the target pose only for the projection and is restored
            // within the same call, so the view it renders is unchanged.
            Vector3 cameraPosition = _cameraWorld.transform.position;
            Quaternion cameraRotation = _cameraWorld.transform.localRotation;

            _cameraWorld.transform.position         = _cameraTarget.position;
            _cameraWorld.transform.localRotation    = _cameraTarget.localRotation;

            for(int i = 0, iC = _points.Count; i < iC; ++i)
            {
                LessonPoint point                   = _points[i];
                // The screen point's z is the depth from the world camera, which
                // ScreenToWorldPoint reuses as distance from the GUI camera; z is zeroed
                // afterwards.
                Vector3 position                    = _cameraGUI.ScreenToWorldPoint(_cameraWorld.WorldToScreenPoint(point.target.position));
                position.z                          = 0;
                point.transform.position            = position;
            }

            _cameraWorld.transform.position         = cameraPosition;
            _cameraWorld.transform.localRotation    = cameraRotation;
        }
        #endregion

        #region Event Handlers
        private void HandleResolutionChanged(DisplayProxy sender)
        {
            if(IsShowing == true)
            {
                Layout();
            }
        }
        #endregion
    }
}
