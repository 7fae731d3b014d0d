/*
 * Lists the current course's units for the current class as expandable rows and shows the lessons
 * of one expanded unit at a time. OnShowStart spawns one unit component per unit with separators
 * between them. It keeps them in `components` for the download-all and delete-all buttons, and
 * auto-expands the unit that ClassLessonProxy reports as last played. Pressing a unit collapses
 * the open one, returns every lesson row to the pool, refills rows for the new unit and starts a
 * coroutine that scrolls it into view. Subclasses replace the header, separators, screen event and
 * how a lesson is opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.Classroom.View;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.View;
using TORLAVAN.Core;
using TORLAVAN.Teacher.View.Admin;
using UnityEngine;
using UnityEngine.Serialization;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ViewLessonPlans : AbstractTORLAVANView
    {
        #region CONSTANTS

        /// <summary>
        /// Height of each spacer between units; the scroll maths also uses it as padding.
        /// </summary>
        private const float MARGIN_HEIGHT = 12;

        #endregion

        #region HEADER: View components

        [SerializeField] private UnityEngine.UI.Button downloadAll;
        [SerializeField] private UnityEngine.UI.Button deleteAll;
        [SerializeField] private RectTransform spawnRoot;
        [SerializeField] private GameObject errorArea;
        [SerializeField] private UnityEngine.UI.LocalisedText errorTitleText;
        [SerializeField] private UnityEngine.UI.LocalisedText errorMessageText;

        #endregion

        #region HEADER: Containers

        [FormerlySerializedAs("_containerUnits")]
        [SerializeField] private RectTransform containerUnits;
        [SerializeField] private RectTransform whereToSpawnUnits;

        [FormerlySerializedAs("_scrollRect")]
        [SerializeField] private UnityEngine.UI.ScrollRect scrollRect;
        [SerializeField] private AnimationCurve scrollCurve;

        [SerializeField] private float scrollDuration = 0.5f;

        #endregion

        #region HEADER: Prefabs

        [FormerlySerializedAs("_prefabLessonPlan")]
        [SerializeField] private ComponentLessonPlan prefabLessonPlan;
        [FormerlySerializedAs("_prefabUnit")]
        [SerializeField] private ComponentLessonPlanUnit prefabUnit;
        [FormerlySerializedAs("_prefabHeader")]
        [SerializeField] protected GameObject prefabHeader;

        #endregion
        
        [SerializeField] private Color evenColor;
        [SerializeField] private Color unevenColor;

        [SerializeField] private UnityEngine.UI.Text fullLevelName;

        #region PROPERTIES: Reusability

        /// <summary>
        /// One entry per spawned unit, in course order. Nothing in this class removes entries, so
        /// the download-all and delete-all buttons act on every unit added. Its count also offsets
        /// the index given to lesson rows.
        /// </summary>
        private List<ComponentLessonPlanUnit> components = new List<ComponentLessonPlanUnit>();

        /// <summary>
        /// Lesson rows are shared across units. All are released on every unit press, so only the
        /// expanded unit ever holds rows.
        /// </summary>
        private Pool<ComponentLessonPlan> poolLessons;

        #endregion

        #region PROPERTIES: Selection

        /// <summary>
        /// Null when no unit is expanded.
        /// </summary>
        private ComponentLessonPlanUnit expandedUnit;
        /// <summary>
        /// The unit that was expanded before the current one. The scroll coroutine reads it to
        /// allow for the height that unit loses when it collapses.
        /// </summary>
        private ComponentLessonPlanUnit previousExpandedUnit;

        /// <summary>
        /// The row in the expanded unit whose lesson matches ClassLessonProxy.currentLesson, or
        /// null. HandlePlayLesson checks it before sending the highlighted-lesson analytics event.
        /// </summary>
        private ComponentLessonPlan highlightLessonPlan;

        /// <summary>
        /// Kept so that a new expand can stop an unfinished scroll before starting its own.
        /// </summary>
        private Coroutine bringIntoViewRoutine;

        #endregion

        #region Unity Events

        protected void Start()
        {
            errorArea.SetActive(false);

            downloadAll.onClick.AddListener(OnDownloadAllClicked);
            deleteAll.onClick.AddListener(OnDeleteAllClicked);

            // In USB mode both buttons are hidden, but their listeners are still attached above.
            downloadAll.gameObject.SetActive(!USBManager.IsUSBEnabled);
            deleteAll.gameObject.SetActive(!USBManager.IsUSBEnabled);
        }
        
        protected void OnDestroy()
        {
            downloadAll.onClick.RemoveAllListeners();
            deleteAll.onClick.RemoveAllListeners();
        }
        
        #endregion

        #region HANDLERS

        /// <summary>
        /// Hides the error area first, then asks every unit to download. Failures come back through
        /// OnDownloadFailed, which can show the area again.
        /// </summary>
        private void OnDownloadAllClicked()
        {
            errorArea.SetActive(false);
            for (int i = 0; i < components.Count; i++)
            {
                components[i].Download();
            }
            
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Download All");
        }

        /// <summary>
        /// Unlike download-all, this leaves the error area as it is.
        /// </summary>
        private void OnDeleteAllClicked()
        {
            for (int i = 0; i < components.Count; i++)
            {
                components[i].DeleteImmediately();
            }
            
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Delete All");
        }

        /// <summary>
        /// Virtual so a subclass can use a different header type. This version expects a
        /// ComponentTeacherHeader somewhere under prefabHeader and needs
        /// ClassProxy.instance.CurrentClass to be set.
        /// </summary>
        protected virtual void CreateHeader()
        {
            var header = Instantiate(prefabHeader, this.transform, false);
            ComponentTeacherHeader barScreen = header.GetComponentInChildren<ComponentTeacherHeader>();

            barScreen.Setup(ComponentTeacherHeader.HeaderType.ClassName, ClassProxy.instance.CurrentClass.Name, "teacherClassTeachLesson");
            barScreen.EventBack += HandleTeacherBarBack;
        }

        /// <summary>
        /// Setup a pool of LessonComponents, which we retrieve whenever a unit gets expanded.
        /// Setup the header bar and show the full level name of the current class.
        /// </summary>
        protected override void OnCreate()
        {
            // Released lesson rows are parked, inactive, under this view's own RectTransform.
            RectTransform poolParent = GetComponent<RectTransform>();
            poolLessons = new Pool<ComponentLessonPlan>(prefabLessonPlan, poolParent);

            CreateHeader();

            fullLevelName.text = ClassProxy.instance.CurrentClass.FullStage;
        }

        /// <summary>
        /// Adds an empty layout element MARGIN_HEIGHT tall. The `last` flag is ignored here but is
        /// used by the subclass.
        /// </summary>
        protected virtual void SpawnSeparator(RectTransform parent, bool last)
        {
            var o = new GameObject("_ex_margins", typeof(RectTransform), typeof(UnityEngine.UI.LayoutElement));
            o.transform.SetParent(parent);
            o.GetComponent<UnityEngine.UI.LayoutElement>().preferredHeight = MARGIN_HEIGHT;
        }

        protected virtual void SendScreenEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Tap and Teach Lessons");
        }
        
        /// <summary>
        /// Get the units associated with this course.
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);
            SendScreenEvent();
            
            IList<UnitVO> units = CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse);
            ComponentLessonPlanUnit lastPlayedUnit = null;
            bool first = true;
            
            for (int i = 0; i < units.Count; i++)
            {
                UnitVO vo = units[i];
                
                // A separator goes before every unit except the first, and one more goes after the
                // loop. Three units give unit, sep, unit, sep, unit, sep.
                if (!first)
				{
					SpawnSeparator(whereToSpawnUnits, false);
				}
				first = false;

				//We keep these components in a list so we can setup downloading
				ComponentLessonPlanUnit unitComponent = Instantiate(prefabUnit, whereToSpawnUnits, false);
                unitComponent.Setup(vo, spawnRoot, i);
                // unitComponent is declared inside the loop, so each handler captures its own unit.
                unitComponent.OnClicked += () => HandleUnitPressed(unitComponent, false);
                unitComponent.DownloadFailed += OnDownloadFailed;
                components.Add(unitComponent);

                // The variable is overwritten on each match, so if several units match, the latest
                // one in course order is expanded.
                if (ClassLessonProxy.instance.LastPlayedUnit(vo) == vo)
                {
                    lastPlayedUnit = unitComponent;
                }
            }	
            SpawnSeparator(whereToSpawnUnits, true);

            // Resets the scroll to the top before any auto-expand, so the scroll coroutine
            // measures from a known position.
            scrollRect.verticalNormalizedPosition = 1f;

            if (lastPlayedUnit != null)
            {
                // Goes through the same path as a user press, so that unit is expanded and
                // scrolled into view.
                HandleUnitPressed(lastPlayedUnit, true);
            }
        }

        private void OnDownloadFailed(DownloadManagerError.DownloadErrorType type)
        {
            // `this != null` uses Unity's overloaded comparison, so a failure reported after this
            // view was destroyed is ignored.
            if (this != null && errorArea != null)
            {
                DownloadErrorHelper.ResolveDownloadErrorTypeOnCanvas(type, errorArea, errorTitleText, errorMessageText);
            }
        }
        
        /// <summary>
        /// Get the lessons for unit that was clicked.
        /// </summary>
        /// <param name="unit">the unit unit whose lessons we want to retrieve</param>
        private void HandleUnitPressed(ComponentLessonPlanUnit unit, bool isAutoExpand)
        {
            // The order matters. The old unit is collapsed and its rows returned to the pool
            // before LoadLessons allocates new ones. Pressing the already expanded unit only
            // collapses it and clears both selection fields. The new unit is not expanded here;
            // the coroutine does that after measuring.
            errorArea.SetActive(false);

            //close the previously expanded unit.
            if (expandedUnit != null)
            {
                expandedUnit.ToggleExpanded(false);
            }

            //recycle the lesson components
            poolLessons.ReleaseAll();

            if (unit == expandedUnit)
            {
                expandedUnit = null;
                previousExpandedUnit = null;
                return;
            }

            // Remembered so DoBringExpandedIntoView can correct for the collapse of this unit.
            previousExpandedUnit = expandedUnit;
            expandedUnit = unit;

            LoadLessons();
            BringExpandedIntoView();
        }
        #endregion

        #region PRIVATE FUNCTIONS

        private void LoadLessons()
        {
            // Row colours alternate by position: rows 0, 2, 4 get evenColor and rows 1, 3 get
            // unevenColor. The index passed to Setup continues after the unit indices. With 5
            // units, lessons are numbered 5, 6, 7 and so on.
            List<LessonVO> lessons = expandedUnit.UnitVO.lessons;

            highlightLessonPlan = null;

            int coloredLessons = 0;
            for(int i = 0; i < lessons.Count; i++)
            {
                LessonVO lvo = lessons[i];
                ComponentLessonPlan comp = poolLessons.Allocate();
                Color color = coloredLessons % 2 == 0 ? evenColor : unevenColor;
                comp.Setup(lvo, color, spawnRoot, components.Count + coloredLessons);
                comp.transform.SetParent(expandedUnit.containerLessons, false);
                // Pooled rows are reused, so each handler is removed before it is added again.
                // This keeps repeated expands from stacking subscriptions.
                comp.OnStartLesson -= HandlePlayLesson;
                comp.OnStartLesson += HandlePlayLesson;
                comp.OnDownloadLesson -= HandleDownloadLesson;
                comp.OnDownloadLesson += HandleDownloadLesson;
                comp.DownloadFailed -= OnDownloadFailed;
                comp.DownloadFailed += OnDownloadFailed;
                LessonVO currentLesson = ClassLessonProxy.instance.currentLesson;
                if (currentLesson != null && lvo.lessonID == currentLesson.lessonID)
                {
                    highlightLessonPlan = comp;
                }
                else
                {
                    // Non-matching rows are unhighlighted and clear lastViewed on the unit found
                    // above them.
                    comp.Highlight(false);
                    comp.GetComponentInParent<ComponentLessonPlanUnit>().lastViewed = false;
                }
                
                coloredLessons++;
            }
            
            // The highlight is applied after the loop, so non-matching rows that come after the
            // match in the list cannot reset lastViewed back to false.
            if (highlightLessonPlan != null)
            {
                highlightLessonPlan.Highlight(true);
                highlightLessonPlan.GetComponentInParent<ComponentLessonPlanUnit>().lastViewed = true;
            }
            
            // Forces a layout pass so row sizes are current before the scroll coroutine measures
            // them.
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// A single lesson download only clears any earlier error; failures arrive through
        /// OnDownloadFailed.
        /// </summary>
        private void HandleDownloadLesson(LessonVO a)
        {
            errorArea.SetActive(false);
        }

        /// <summary>
        /// Virtual; this version passes the lesson along with this view's type to
        /// ViewClassroomModule.
        /// </summary>
        protected virtual void OpenLessonView(LessonVO lesson)
        {
            ChangeLocation<ViewClassroomModule>(new ClassroomModuleVO(lesson, typeof(ViewLessonPlans)));
        }
        
        private void HandlePlayLesson(LessonVO lesson)
        {
            // The analytics event fires only for a playable lesson that is also the highlighted
            // current lesson.
            if ((lesson.activitySets.Count > 0 || lesson.printPageReferences.Count > 0) 
                && highlightLessonPlan != null && highlightLessonPlan.Lesson != null 
                && highlightLessonPlan.Lesson.lessonID == lesson.lessonID)
            {
                AnalyticsTrackerProxy.instance.SendStartTapAndTeachLessonIsHighlighted(lesson);
            }
            
            // Activity sets take precedence; a lesson that has only print pages opens the book
            // spread of its first page. A lesson with neither only logs an error.
            if (lesson.activitySets.Count > 0)
            {
                OpenLessonView(lesson);
            }
            else if (lesson.printPageReferences.Count > 0)
            {
                ClassLessonProxy.instance.SetLesson(lesson);
                OpenOverlay<OverlayBookSpreadView>(lesson.printPageReferences[0]);
            }
            else
            {
                Debug.LogError("No activities and no printpagereferences in lesson");
            }
        }
        #endregion

        #region private functions (handlers)

        private void HandleTeacherBarBack(ComponentTeacherHeader sender)
        {
            ChangeLocation<ViewClassMenu>();
            AnalyticsTrackerProxy.instance.SendStopTapAndTeachTiming();
        }
        #endregion

        #region private functions (scrolling)

        /// <summary>
        /// Stops any running scroll so that two coroutines never animate containerUnits at once.
        /// </summary>
        private void BringExpandedIntoView()
        {
            if (bringIntoViewRoutine != null)
            {
                StopCoroutine(bringIntoViewRoutine);
            }
            bringIntoViewRoutine = StartCoroutine(DoBringExpandedIntoView(expandedUnit));
        }


        /// <summary>
        /// Since other than the expanded the other unit components always stay the same, collapsing this unit is the first step in scrolling to it.
        /// If a different unit was previously open, this other unit gets collapsed to. We then determine the height of the gap between the top border of the scrollview
        /// and the top of the unit. We add the new height that the expanded unit should have at the end of this coroutine to this gap, and set this to be a new goal to place
        /// containerunits by. The clamp is to make sure the bottom border of our scrollview can accommodate for our unit's height.           
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private IEnumerator DoBringExpandedIntoView(ComponentLessonPlanUnit unit)
        {
            // targetY starts at the unit's anchored y. If the previous unit sits higher, its
            // collapse frees cachedFullHeight minus minHeight, and that amount is added. For
            // example, a previous unit going from 400 to 100 moves a target at -600 to -300.
            Rect viewportRect = spawnRoot.rect;
            RectTransform rectDistance = (RectTransform)unit.transform;
            float targetY = rectDistance.anchoredPosition.y;
            if (previousExpandedUnit != null)
            {
                float previousHeight = previousExpandedUnit.fullHeight;
                // check if previous expanded unit is above this unit. 
                RectTransform previousRectDistance = (RectTransform)previousExpandedUnit.transform;
                if (previousRectDistance.anchoredPosition.y > rectDistance.anchoredPosition.y)
                {
                    float sizeDiff = previousExpandedUnit.cachedFullHeight - previousExpandedUnit.minHeight;
                    targetY += sizeDiff;
                }

                yield return new WaitForSeconds(0.05f);
            }
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();

            // Another press during the waits may have changed the selection; this instance then
            // stops without expanding or scrolling.
            if (unit != expandedUnit)
            {
                yield break;
            }

            unit.ToggleExpanded(true);

            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();

            // yDist is the bottom of the expanded unit. Example: targetY -300, fullHeight 500,
            // container y 0, viewport 600, maxScrollVert 200. That gives yDist -800, targetMargin
            // -800 and verticalMargin -800+600-12-200 = -412.
            float yDist = targetY - unit.fullHeight;
            float targetMargin = containerUnits.anchoredPosition.y + yDist;

            float viewportHeight = ((RectTransform)scrollRect.transform).rect.height;
            float maxScrollVert = containerUnits.rect.height - whereToSpawnUnits.rect.height;

            float verticalMargin = targetMargin + viewportHeight - MARGIN_HEIGHT - maxScrollVert;

            // With the numbers above, minHeight is -300+0+12 = -288. Math.Max keeps -288, so the
            // scroll never moves further than it takes to bring the unit's top within
            // MARGIN_HEIGHT of the container origin.
            float minHeight = targetY + containerUnits.anchoredPosition.y + MARGIN_HEIGHT;

            verticalMargin = Math.Max(verticalMargin, minHeight);

            // Only a negative result scrolls; the container then moves up by its size, +288 in the
            // example. Otherwise the position is left as is.
            if (verticalMargin < 0)
            {
                Vector2 startPos = containerUnits.anchoredPosition;
                Vector2 endPos = startPos - new Vector2(0, verticalMargin);

                float start = Time.time;
                float stop = Time.time + scrollDuration;

                float now = Time.time;

                while (now <= stop)
                {
                    // Time is normalised over scrollDuration and shaped by scrollCurve. It can
                    // pass 1 slightly on the last frame, so endPos is set exactly afterwards.
                    float normalizedTime = (Time.time - start) / scrollDuration;

                    float blendedTime = scrollCurve.Evaluate(normalizedTime);

                    Vector2 position = Vector2.Lerp(startPos, endPos, blendedTime);

                    containerUnits.anchoredPosition = position;

                    now = Time.time;

                    yield return null;
                }

                containerUnits.anchoredPosition = endPos;
            }
        }
        #endregion

        #region Pool

        /// <summary>
        /// A simple pool of MonoBehaviour instances: free items wait in a queue and handed-out
        /// items are tracked in a list. Allocate instantiates only when the queue is empty and
        /// leaves parenting to the caller.
        /// </summary>
        private class Pool<T> where T : MonoBehaviour
        {
            private readonly Queue<T> pool;
            private readonly List<T> allocated;
            private readonly T prefab;
            private readonly RectTransform parentTo;

            public Pool(T prefab, RectTransform discardParent)
            {
                parentTo = discardParent;
                this.prefab = prefab;
                pool = new Queue<T>();
                allocated = new List<T>();
            }

            public T Allocate()
            {
                T item = pool.Count > 0 ? pool.Dequeue() : UnityEngine.Object.Instantiate(prefab);
                allocated.Add(item);
                item.gameObject.SetActive(true);
                return item;
            }

            public void ReleaseAll()
            {
                // Walks the list backwards so RemoveAt does not shift items not yet visited. Each
                // item is parked inactive under the discard parent.
                for (int i = allocated.Count - 1; i >= 0; i--)
                {
                    T item = allocated[i];
                    item.transform.SetParent(parentTo, false);
                    item.gameObject.SetActive(false);
                    allocated.RemoveAt(i);
                    pool.Enqueue(item);
                }
            }

            /// <summary>
            /// Items not currently allocated are ignored. Unlike ReleaseAll, this detaches the item
            /// to the scene root rather than the discard parent.
            /// </summary>
            public void Release(T item)
            {
                if (!allocated.Contains(item))
                {
                    return;
                }

                allocated.Remove(item);
                pool.Enqueue(item);
                item.transform.parent = null;
                item.gameObject.SetActive(false);
            }
        }

        #endregion
    }

}
