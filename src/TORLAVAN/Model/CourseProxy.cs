/*
 * A singleton for course navigation: it resolves the current course from ManifestProxy and offers
 * lookups between levels, units, lessons and activity sets. Most queries either walk the course
 * tree in level, unit, lesson, activity-set order or use the course's ID dictionaries, so they
 * depend on ManifestProxy already holding a course. Loading runs as a coroutine started by Load
 * and ends in a loaded or failed dispatch depending on the user's role. It also keeps a per-user
 * hardlock point in PlayerPrefs as a "userID:activityID" string and compares it with the first
 * hard-locked activity set of the course.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TORLAVAN.Content;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;

namespace TORLAVAN.Model {
    public class CourseProxy : AbstractLoadableProxy {

        /// <summary>
        /// Used as the SourceTypeMapping key for flashcards; the other keys are upper-case codes.
        /// </summary>
        public static readonly string FLASHCARD_LITERAL = "flashcard".ToLower();
        
        public static CourseProxy instance { get { return GetOrCreateProxy<CourseProxy>(); } }
        /// <summary>
        /// Set only by FindHardlockPoint and stays null until a hard-locked activity set is found.
        /// </summary>
        public string courseHardlockPoint { get; private set; }
        
        /// <summary>
        /// Raised from the CurrentCourse getter, not by ManifestProxy, so listeners hear of a
        /// change only when some code next reads CurrentCourse.
        /// </summary>
        public event CourseProxyEvent EventCourseChanged;
        private CourseVO currentCourse;
        public CourseVO CurrentCourse {
            get {
                CourseVO course = ManifestProxy.instance.CurrentCourse;
                // Compares by reference with the last course seen: the first read after
                // ManifestProxy switches courses fires the event once, and later reads stay quiet
                // until it changes again. Going from a course to null also counts as a change.
                if (currentCourse != course) {
                    currentCourse = course;
                    if (EventCourseChanged != null)
                        EventCourseChanged(this);
                }
                return course;
            }
        }

        public Dictionary<string, SourceTypeDefinition> SourceTypeMapping {
            get;
            private set;
        }
        
        /// <summary>
        /// Built in Awake, so SourceTypeMapping is null before the component wakes. SortOrder
        /// values fall into ascending bands (0-2, 20-22, 40, 60, 1000, 10000) with gaps between
        /// groups. Dictionary.Add throws if a key is added twice.
        /// </summary>
        protected void Awake() {
            SourceTypeMapping = new Dictionary<string, SourceTypeDefinition>();
            SourceTypeMapping.Add("SB", new SourceTypeDefinition("Student's Book", 0));
            SourceTypeMapping.Add("PB", new SourceTypeDefinition("Pupil's Book", 1));
            SourceTypeMapping.Add("LANG", new SourceTypeDefinition("Language Book", 2));

            SourceTypeMapping.Add("AB", new SourceTypeDefinition("Activity Book", 20));
            SourceTypeMapping.Add("WB", new SourceTypeDefinition("Workbook", 21));
            SourceTypeMapping.Add("LIT", new SourceTypeDefinition("Literacy Book", 22));
            SourceTypeMapping.Add("EAB", new SourceTypeDefinition("Essential Activity Book", 40));
            SourceTypeMapping.Add("DP", new SourceTypeDefinition("Student's App", 60));
            SourceTypeMapping.Add(FLASHCARD_LITERAL, new SourceTypeDefinition("Flashcards", 1000));
            SourceTypeMapping.Add("TLP", new SourceTypeDefinition("Extras", 10000));
        }

        public class SourceTypeDefinition {
            public string Text;
            public int SortOrder;

            public SourceTypeDefinition(string text, int sortOrder) {
                this.Text = text;
                this.SortOrder = sortOrder;
            }
        }
        
        /// <summary>
        /// base.Load runs only when loading is not already done, but the content flag is always
        /// cleared and a new RoutineLoad started, so a repeated Load still ends in a dispatch.
        /// </summary>
        public override void Load() {
            if(!IsDone) {
                base.Load();
            }
            _loadedCourseContent = false;
            StartCoroutine(RoutineLoad());
        }
        private bool _loadedCourseContent;
        
        /// <summary>
        /// LoadCourseContent sets the flag synchronously, so the wait loop does not spin after it.
        /// Students receive Loaded only if IsDone is still false at that point, otherwise a
        /// failure. Every other role receives Loaded here unconditionally.
        /// </summary>
        private System.Collections.IEnumerator RoutineLoad() {
            if(!IsDone) {
                LoadCourseContent();
                while(!IsDone && !_loadedCourseContent) {
                    yield return null;
                }
            }

            if(UserProxy.instance.IsStudent) {
                if(!IsDone) {
                    Debug.Log("[CourseProxy] Loaded");
                    DispatchLoaded();
                }
                else {
                    Debug.LogError("[CourseProxy] Failed to load");
                    DispatchFailedToLoad("Failed to load the course proxy", false);
                }
            }
            else {
                DispatchLoaded();
            }
        }

        /// <summary>
        /// Marks content as loaded at once and, for teachers, dispatches Loaded immediately, ahead
        /// of the dispatch RoutineLoad makes for non-students.
        /// </summary>
        private void LoadCourseContent() {
            Debug.LogWarning("Loading course Content");

            _loadedCourseContent = true;
            if(UserProxy.instance.IsTeacher) {
                DispatchLoaded();
            }
        }
        
        /// <summary>
        /// index advances in step with i, so the result is the unit's 1-based position in
        /// CurrentCourse.Units, e.g. the third unit gives 3. A unit not in the list, matched by
        /// reference, gives 0.
        /// </summary>
        public int GetUnitNumber(UnitVO unit) {
            int index = 0;
            for(int i = 0; i < CurrentCourse.Units.Count; i++) {
                if(unit == CurrentCourse.Units[i]) {
                    return index + 1;
                }
                else {
                    index++;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Matches by lessonID rather than by reference and returns the first unit whose lessons
        /// contain that ID, or null.
        /// </summary>
        public UnitVO FindUnitForLesson(LessonVO lesson) {
            for(int i = 0; i < CurrentCourse.Units.Count; i++) {
                for(int j = 0; j < CurrentCourse.Units[i].lessons.Count; j++) {
                    if(lesson.lessonID == CurrentCourse.Units[i].lessons[j].lessonID) {
                        return CurrentCourse.Units[i];
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// If the lesson is in no unit, null is passed on, and the result is null unless some level
        /// lists a null unit.
        /// </summary>
        public LevelVO FindLevelForLesson(LessonVO lesson) {
            var unit = FindUnitForLesson(lesson);
            return FindLevelForUnit(unit);
        }
        /// <summary>
        /// Units are matched by reference here, unlike the ID match in FindUnitForLesson.
        /// </summary>
        public LevelVO FindLevelForUnit(UnitVO unit) {
            for (int levelI = 0; levelI < CurrentCourse.Levels.Count; levelI++) {
                for (int unitI = 0; unitI < CurrentCourse.Levels[levelI].Units.Count; unitI++) {
                    if (CurrentCourse.Levels[levelI].Units[unitI] == unit) {
                        return CurrentCourse.Levels[levelI];
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Searches CurrentCourse.Lessons by ActivitySetID and returns the first lesson holding
        /// that ID, or null.
        /// </summary>
        public LessonVO FindLessonForActivity(ActivitySetVO activity) {
            for(int i = 0; i < CurrentCourse.Lessons.Count; i++) {
                for(int j = 0; j < CurrentCourse.Lessons[i].activitySets.Count; j++) {
                    if(activity.ActivitySetID == CurrentCourse.Lessons[i].activitySets[j].ActivitySetID) {
                        return CurrentCourse.Lessons[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each ID getter returns null with a warning when there is no current course or the ID is
        /// missing from the matching lookup dictionary.
        /// </summary>
        public UnitVO GetUnitForID(string id) {
            if(CurrentCourse == null || !CurrentCourse.LookupUnits.ContainsKey(id)) {
                Debug.LogWarning("Cannot find unit with ID: " + id);
                return null;
            }
            return CurrentCourse.LookupUnits[id];
        }
        
        public LessonVO GetLessonForID(string id) {
            if(CurrentCourse == null || !CurrentCourse.LookupLessons.ContainsKey(id)) {
                Debug.LogWarning("Cannot find lesson with ID: " + id);
                return null;
            }
            return CurrentCourse.LookupLessons[id];
        }
        
        public ActivitySetVO GetActivitySetForID(string id) {
            if(CurrentCourse == null || !CurrentCourse.LookupActivitySets.ContainsKey(id)) {
                Debug.LogWarning("Cannot find activity with ID: " + id);
                return null;
            }
            return CurrentCourse.LookupActivitySets[id];
        }
        
        public ActivityVO GetActivityForID(string id) {
            if(CurrentCourse == null || !CurrentCourse.LookupActivities.ContainsKey(id)) {
                Debug.LogWarning("Cannot find activity with ID: " + id);
                return null;
            }
            return CurrentCourse.LookupActivities[id];
        }

        public BookSpreadVO GetBookForID(string id) {
            if (CurrentCourse == null || !CurrentCourse.LookupBooks.ContainsKey(id)) {
                Debug.LogWarning("Cannot find book with ID: " + id);
                return null;
            }
            return CurrentCourse.LookupBooks[id];
        }
        
        /// <summary>
        /// Gets the activityset number string (with respect to the original designated number for the activity in the curriculum) for the respective ActivitySetVO passed in
        /// </summary>
        /// <param name="vo">the ActivitySetVO object to find a string for</param>
        /// <returns>the string that takes into account sub activitysets</returns>
        public string GetActivityName(ActivitySetVO vo) {
            // IndexOf finds vo among its lesson's activity sets, so the third set of a lesson
            // gives "3"; the number comes from position, not from the data.
            return (FindLessonForActivity(vo).activitySets.IndexOf(vo) + 1).ToString();
        }
        
        /// <summary>
        /// Copies the unit's lessons into a new group in order, skipping null entries.
        /// </summary>
        public ClassLessonGroupVO GetLessonGroups(UnitVO unit) {
			ClassLessonGroupVO lessonGroup = new ClassLessonGroupVO();

            for(int i = 0; i < unit.lessons.Count; i++) {
				LessonVO lesson = unit.lessons[i];
                if(lesson != null) {
                    lessonGroup.AddLesson(lesson);
                }
            }

			return lessonGroup;
		}
        
        public void SetHardlockUserPoint(string activityID) {
            // Stored as "userID:activityID" under one key for the whole device, so setting it for
            // one user overwrites any other user's point.
            PlayerPrefs.SetString("keyHardlockPoint", UserProxy.instance.activeUserID + ":" + activityID);
            PlayerPrefs.Save();
        }
        
        /// <summary>
        /// Returns the activity ID only when the stored user matches the active user. A stored
        /// value that does not split into exactly two parts on ':', for example an ID containing a
        /// colon, logs an error and gives null.
        /// </summary>
        public string GetHardlockUserPoint() {
            if(PlayerPrefs.HasKey("keyHardlockPoint")) {
                string[] keyInformation = PlayerPrefs.GetString("keyHardlockPoint").Split(':');
                if(keyInformation.Length != 2) {
                    Debug.LogError("INCORRECT STRING IN HARDLOCKPOINT: " + PlayerPrefs.GetString("keyHardlockPoint") + " (format should be user_id:activity_id)");
                    return null;
                }
                string userID = keyInformation[0];
                string activityID = keyInformation[1];
                if(userID == UserProxy.instance.activeUserID) {
                    return activityID;
                }
                else {
                    return null;
                }
            }
            return null;
        }
        
        public void ClearHardlockUserPoint() {
            PlayerPrefs.DeleteKey("keyHardlockPoint");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// True only when a stored point for this user and a course hardlock point both exist and
        /// differ, e.g. stored "a12" against course "b7". If either is null the result is false.
        /// </summary>
        public bool CheckHardlockRemoved() {
            var a = GetHardlockUserPoint();
            return a != null && courseHardlockPoint != null && a != courseHardlockPoint;
        }
        
        /// <summary>
        /// Takes the first hard-locked set in level, unit, lesson order; when none is found, the
        /// previous courseHardlockPoint is left unchanged.
        /// </summary>
        private void FindHardlockPoint() {
            var foundActivityGUID = default(string);
            var activitySets = GetAllCourseActivities(CurrentCourse);
            for (int i = 0, count = activitySets.Count; i < count; i++) {
                var set = activitySets[i];
                if (set.IsHardLocked) {
                    foundActivityGUID = set.ActivitySetID;
                    break;
                }
            }

            if (foundActivityGUID != null) {
                courseHardlockPoint = foundActivityGUID;
                Debug.LogFormat("[CourseProxy] Hard locked from: {0}", courseHardlockPoint);
            }
        }

        /// <summary>
        /// A null argument falls back to CurrentCourse, and to an empty list if that is null too.
        /// Units are flattened in level order. The lesson and activity variants below have no
        /// fallback and need a non-null course.
        /// </summary>
        public IList<UnitVO> GetAllCourseUnits(CourseVO course = null) {
            if(course == null) {
                if(CurrentCourse == null) {
                    Debug.LogError("COURSE IS NULL");
                    return new List<UnitVO>();
                }
                course = CurrentCourse;
            }

            var allUnits = new List<UnitVO>();
            for(int levelIndex = 0; levelIndex < course.Levels.Count; levelIndex++) {
                LevelVO level = course.Levels[levelIndex];
                
                allUnits.AddRange(level.Units);
            }
            return allUnits;
        }
        
        public IList<LessonVO> GetAllCourseLessons(CourseVO course) {
            var allLessons = new List<LessonVO>();
            for(int levelIndex = 0; levelIndex < course.Levels.Count; levelIndex++) {
                LevelVO level = course.Levels[levelIndex];
                for(int unitIndex = 0; unitIndex < level.Units.Count; unitIndex++) {
                    UnitVO unit = level.Units[unitIndex];
                    allLessons.AddRange(unit.lessons);
                }
            }

            return allLessons;
        }
        
        public IList<ActivitySetVO> GetAllCourseActivities(CourseVO course) {
            var allActivities = new List<ActivitySetVO>();
            for(int levelIndex = 0; levelIndex < course.Levels.Count; levelIndex++) {
                LevelVO level = course.Levels[levelIndex];
                for(int unitIndex = 0; unitIndex < level.Units.Count; unitIndex++) {
                    UnitVO unit = level.Units[unitIndex];
                    for(int lessonIndex = 0; lessonIndex < unit.lessons.Count; lessonIndex++) {
                        allActivities.AddRange(unit.lessons[lessonIndex].activitySets);
                    }
                }
            }

            return allActivities;
        }

        /// <summary>
        /// For debugging purposes.
        /// Prints all OG activitysets and their unit name / lesson name / session name to console (in the format of course nav).
        /// This can be used for assigning activity set homeworks in debugging builds.
        /// </summary>
        public void PrintOGPath() {
            // Only sets marked OpenGradable are listed; the colour tags are Unity console rich
            // text.
            var A = GetAllCourseUnits(CurrentCourse);
            var str = "<color=red>All OGs:</color>\n";
            var hasAnyOG = false;
            foreach(var u in A) {
                foreach(var l in u.lessons) {
                    foreach(var acset in l.activitySets) {
                        if(acset.gradableType == ActivityVO.GradableType.OpenGradable) {
                            str += "\n<color=white>--------------------------------------------------------------------------------</color>\n";
                            str += "<color=lime>Unit: </color>" + u.title + " || <color=lime>lesson:</color>" + l.title + " || <color=lime>Name: </color>" + acset.Title;
                            hasAnyOG = true;
                        }
                    }
                }
            }
            if(hasAnyOG) {
                Debug.Log(str);
            }
            else {
                Debug.Log("\n<color=red>No OGs found for this subscription</color>");
            }
        }

        public delegate void CourseProxyEvent(CourseProxy sender);
    }
}
