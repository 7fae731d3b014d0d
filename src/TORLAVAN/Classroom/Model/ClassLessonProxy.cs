using System;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Classroom.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using TORLAVAN.RCF;
using TORLAVAN.View;
using UnityEngine;
using DG.Tweening;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace TORLAVAN.Classroom.Model
{
    public class ClassLessonProxy : AbstractProxy
    {
        private const float MIN_TIME_BETEEN_SWITCH = 1.5f;

        public delegate void ClassProxyEvent();
        public event ClassProxyEvent EventActivityChanged = delegate { };
        public event ClassProxyEvent EventEndLesson = delegate { };

        public event Action<UnitVO, LessonVO> OnLessonChanged = delegate { };
        public event Action<ActivitySetVO> OnActivityChanged = delegate { };

        // trigger if filtered activities are available
        public event Action EventFilteredActivitiesChanged = delegate { };
        public event Action FiltersUpdated = delegate { };

        public static ClassLessonProxy instance
        {
            get { return GetOrCreateProxy<ClassLessonProxy>(); }
        }

        private float lastSwitch = -5;

        public bool PendingActivityLoad => Time.realtimeSinceStartup - lastSwitch < MIN_TIME_BETEEN_SWITCH;

        private List<ActivitySetVO> filteredActivities = null;
        private List<ActivitySetVO> activitySets;

        public List<ActivitySetVO> FilteredActivities
        {
            get { return filteredActivities; }
            set
            {
                filteredActivities = value;
                // No filters displays everything
                if (value.Count == 0)
                {
                    ActiveFilters.Clear();
                    filteredActivities = new List<ActivitySetVO>(ActivitySets);
                }

                // Just in case, launch first viable activity. Just a safe scenario
                if (currentActivityFilteredIndex < 0)
                    JumpToActivity(ActivitySets.IndexOf(filteredActivities[0]));

                EventFilteredActivitiesChanged.Invoke();
            }
        }

        public int currentActivityFilteredIndex
        {
            get { return FilteredActivities.IndexOf(ActivitySets[currentActivityIndex]); }
        }

        public List<ActivitySetVO> ActivitySets
        {
            get { return activitySets; }
            private set
            {
                activitySets = value;
                filteredActivities = new List<ActivitySetVO>(ActivitySets);
            }
        }

        public int lastActivityIndex { get; set; }

        public LessonVO currentLesson { get; private set; }

        public int currentActivityIndex { get; set; }

        public ActivitySetVO currentActivity
        {
            get { return ActivitySets[currentActivityIndex]; }
        }

        public List<string> ActiveFilters
        {
            get { return activeFilters; }
            set
            {
                activeFilters = value;
                FiltersUpdated.Invoke();
            }
        }

        private List<string> activeFilters { get; set; }

        private FilterStorageHandler filterStorageHandler { get; set; }

        protected void Awake()
        {
            filterStorageHandler = new FilterStorageHandler();
        }

        //Playerprefs lastplayed unit
        public UnitVO LastPlayedUnit(UnitVO unit)
        {
            LevelVO level = CourseProxy.instance.FindLevelForUnit(unit);
            string key = "c" + UserProxy.instance.activeUserID;
            string value = PlayerPrefs.GetString(key, "");
            for (int i = 0; i < level.Units.Count; i++)
            {
                if (level.Units[i].unitID == value)
                {
                    return level.Units[i];
                }
            }
            if (level.Units.Count > 0) {
                return level.Units[0];
            } else {
                return null;
            }
        }

        public string GetCurrentUnitAndLessonLabel()
        {
            if (currentLesson != null)
                return CourseProxy.instance.FindUnitForLesson(currentLesson).title + " - " + currentLesson.title;
            return string.Empty;
        }

        public ContentLoadVO StartLesson(LessonVO lesson)
        {
            currentLesson = lesson;
            lastActivityIndex = -1;
            currentActivityIndex = 0;

            ActivitySets = new List<ActivitySetVO>(currentLesson.activitySets);
            ActivitySets = ReplaceDuplicated(activitySets);

            // Load filtering
            ActiveFilters = filterStorageHandler.Load();

            // Use active filters
            FilteredActivities = new List<ActivitySetVO>(FilteredActivities);

            UnitVO unit = CourseProxy.instance.FindUnitForLesson(lesson);
            //Setting lastopenunit
            PlayerPrefs.SetString("c" + UserProxy.instance.activeUserID, unit.unitID);

            OnLessonChanged(unit, lesson);

            return new ContentLoadVO(new ClassLessonLoadVO(lesson), typeof(ViewClassActivity), currentActivity,
                LoadingMode.Standard, true);
        }

        public void EndLesson(Action OnEnd = null)
        {
            ViewClassActivity activityView = FindFirstObjectByType<ViewClassActivity>();
            bool skipEndEvent = false;
            if (activityView != null)
            {
                activityView.ForceOnHideStart(OnEnd);
                if (OnEnd != null)
                    skipEndEvent = true;
            }

            OnLessonChanged(null, null);
            OnActivityChanged(null);

            Time.timeScale = 1.0f;
            
            // Save last used filters
            filterStorageHandler.Store();

            if (EventEndLesson != null && !skipEndEvent)
                EventEndLesson();

            GotoLessonOverview();
        }

        public void PrevFilteredActivity()
        {
            if (currentActivityFilteredIndex > 0)
            {
                lastActivityIndex = currentActivityIndex;
                currentActivityIndex = ActivitySets.IndexOf(FilteredActivities[currentActivityFilteredIndex - 1]);
                GoToActivity();
            }
        }

        public void NextFilteredActivity()
        {
            if (currentActivityFilteredIndex < FilteredActivities.Count - 1)
            {
                lastActivityIndex = currentActivityIndex;
                currentActivityIndex = ActivitySets.IndexOf(FilteredActivities[currentActivityFilteredIndex + 1]);
                GoToActivity();
            }
            else
            {
                GotoLessonOverview();
            }
        }

        public void ReplayActivity()
        {
            lastActivityIndex = currentActivityIndex;
            GoToActivity();
        }

        /// <summary>
        /// Jumps to the given activity if it belongs to the current lesson
        /// </summary>
        public void JumpToActivity(ActivitySetVO activity)
        {
            if (ActivitySets.Contains(activity))
            {
                lastActivityIndex = currentActivityIndex;
                currentActivityIndex = ActivitySets.IndexOf(activity);
                GoToActivity();
            }
        }

        /// <summary>
        /// Jumps to an activity based on the index
        /// </summary>
        /// <param name="index">Index in either FilteredActivites or ActivitySet, depending on bool filteredIndex</param>
        /// <param name="filteredIndex">Should index access based on filtered list</param>
        public void JumpToActivity(int index, bool filteredIndex = false)
        {
            if (index >= 0 && index < (filteredIndex ? FilteredActivities.Count : ActivitySets.Count))
            {
                lastActivityIndex = currentActivityIndex;
                currentActivityIndex = filteredIndex ? ActivitySets.IndexOf(filteredActivities[index]) : index;
                GoToActivity();
            }
        }

        public void LaunchIntialActivity()
        {
            GoToActivity();
        }

        public void LaunchLastActivity()
        {
            currentActivityIndex = ActivitySets.Count - 1;
            GoToActivity();
        }

        // Load up the lesson object
        public void SetLesson(LessonVO lesson)
        {
            currentLesson = lesson;
        }

        private void GoToActivity()
        {
            float switchTime = Time.realtimeSinceStartup;
            float timeDelta = switchTime - lastSwitch;
            lastSwitch = switchTime;


            AbstractActivityView currentView =
                ViewControllerProxy.instance.GetViewController().currentLocation as AbstractActivityView;
            if (currentView != null)
                currentView.OnActivityChange();

            RCFActivitySetController controller = FindFirstObjectByType<RCFActivitySetController>();

            OnActivityChanged(currentActivity);

            if (controller == null)
            {
                ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewClassActivity>(null, true);
                EventActivityChanged();
                return;
            }

            controller.WillEndActivity();
            EventActivityChanged();

            ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayLoadActivityTeacher>();
            ViewControllerProxy.instance.GetViewController()
                .OpenOverlay<OverlayLoadActivityTeacher>(currentActivity, false);
            StartCoroutine(DelayedLoad(controller, currentActivity, timeDelta));
        }

        private void GotoLessonOverview()
        {
            if (UserProxy.instance.IsStudent)
            {
                ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayControlbarStudent>();
                ViewControllerProxy.instance.GetViewController()
                    .ChangeLocation<TORLAVAN.Teacher.View.Dashboard.ViewLessonPlansStudent>();
            }
            else
            {
                ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayControlbar>();
                ViewControllerProxy.instance.GetViewController()
                    .ChangeLocation<TORLAVAN.Teacher.View.Dashboard.ViewLessonPlans>();
            }
        }

        private System.Collections.IEnumerator DelayedLoad(RCFActivitySetController controller,
            ActivitySetVO activityToLoad, float timeDelta)
        {
            float startTime = Time.realtimeSinceStartup;

            //Determines if the activity set can be opened by the student
            var isLocked = StudentProgressProxy.instance.IsActivityLocked(activityToLoad);

            //load answers if the activity set is locked
            if (activityToLoad.gradableType == ActivityVO.GradableType.OpenGradable && isLocked)
            {
                bool waitingForAnswers = true;
                if (EndpointProxy.IsSolrarelPlatformUser)
                {
                    waitingForAnswers = false;
                    yield return null;
                }
                else
                {
                    NotificationProxy.instance.LoadOpenGradableAnswers(activityToLoad.Activities.FirstOrDefault().activityID, activityToLoad.ActivitySetID, (loadComplete, success) =>
                {
                    waitingForAnswers = false;
                });
                }
                while (waitingForAnswers)
                {
                    yield return null;
                }
            }

            // Estimated time to load the vo
            if (timeDelta < MIN_TIME_BETEEN_SWITCH)
            {
                float timeToWait = MIN_TIME_BETEEN_SWITCH - timeDelta;
                while (Time.realtimeSinceStartup < startTime + timeToWait)
                    yield return null;
            }

            if (controller != null && currentActivity == activityToLoad)
            {
                if (activityToLoad.gradableType == ActivityVO.GradableType.OpenGradable && isLocked)
                {
                    controller.Setup(activityToLoad, true, ViewMode.StudentReview);
                }
                else
                {
                    controller.Setup(activityToLoad, false);
                }
            }
        }
        private static List<ActivitySetVO> ReplaceDuplicated(List<ActivitySetVO> activities)
        {
            // check if any activityset duplicated
            for (int i = 0; i < activities.Count; i++)
            {
                ActivitySetVO stepI = activities[i];
                int replacedTime = 0;
                for (int j = i + 1; j < activities.Count; j++)
                {
                    ActivitySetVO stepJ = activities[j];
                    if (stepJ.ActivitySetID == stepI.ActivitySetID)
                    {
                        ActivitySetVO replaced = new ActivitySetVO(
                             stepJ.ActivitySetID + " (" + replacedTime + ")",
                             stepJ.Title,
                             stepJ.RemoteRootPath,
                             stepJ.Mode,
                             stepJ.Activities,
                             stepJ.PrintPageReferences,
                             stepJ.SourceTypes,
                             stepJ.Timer,
                             stepJ.PassPercentage,
                             stepJ.Lives,
                             stepJ.BronzeThreshold,
                             stepJ.SilverThreshold,
                             stepJ.GoldThreshold);
                        activities[j] = replaced;
                        replacedTime++;
                    }
                }
            }
            return activities;
        }

    }
}
