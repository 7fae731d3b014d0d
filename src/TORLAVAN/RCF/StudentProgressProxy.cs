/*
 * Keeps a cache of activity progress for the current student and subscription, keyed by activity
 * set ID, and answers progress, lock and medal queries from it. LoadProgress must run first. It
 * replaces the cache with the disk copy, then merges server activity results and, unless the user
 * is a Solrarel platform user, open-gradable results, saving after each successful merge.
 * StoreProgress and SubmitOpenGradable raise OnActivitySubmitted and update the cache through
 * UpdateLocalCache to build a ProgressDelta. They then send the result after an internet-check
 * coroutine. Teacher sessions skip the cache: their highscores live in a separate in-memory
 * dictionary, and the activity, lesson and unit pass checks return true for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using LitJson;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data.Content;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public class StudentProgressProxy : AbstractProxy
    {
        #region Properties and members


        /// <summary>
        /// Callers share the proxy returned by GetOrCreateProxy instead of creating their own.
        /// </summary>
        public static StudentProgressProxy instance { get { return GetOrCreateProxy<StudentProgressProxy>(); } }

        /// <summary>
        /// Set when a submission finishes the last activity set of its lesson, and read and reset
        /// by GetPendingLessonAndClear. StoreProgress sets it only when the delta's PassedDelta is
        /// PassedState.Passed.
        /// </summary>
        public LessonVO FinishedLesson { get; private set; }

        /// <summary>
        /// LoadProgress replaces this whole dictionary, so a reference to the old instance stops
        /// seeing updates. A missing key means no attempt is cached: the queries treat it as not
        /// passed, highscore 0 and aggregate score 0.
        /// </summary>
        private Dictionary<string, ActivityProgressData> progress = new Dictionary<string, ActivityProgressData>();
        /// <summary>
        /// Highscores for teacher sessions only; this class never writes them to disk.
        /// </summary>
        private Dictionary<string, int> highscoresTeacher = new Dictionary<string, int>();
        /// <summary>
        /// Attempt count at which an unpassed activity counts as skipped. With 3, two failed
        /// attempts are not skipped and a third makes the activity skipped.
        /// </summary>
        private readonly int ATTEMPTS_FORCE_SKIP = 3;
        #endregion



        #region Bootstrapping
        /// <summary>
        /// Calls done(false) and leaves progress untouched when no subscription can be found.
        /// Otherwise done(true) waits for both merges, and it still runs after a failed request
        /// because each merge callback always completes.
        /// </summary>
        public void LoadProgress(Action<bool> done)
        {
            var subscription = SubscriptionProxy.instance.CurrentSubscription;
            var studentId = StudentProxy.instance.CurrentStudent.id;

            // Falls back to looking up the student's subscription when none is current.
            if (subscription == null)
            {
                subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();
            }

            if (subscription != null)
            {
                // The disk copy is loaded first, so the merges that follow layer server results
                // over the stored local state.
                progress = ActivityProgressData.LoadFromDisk(studentId, subscription.ExternalId);
                MergeRoutine(studentId, subscription, () => done(true));
            }
            else
            {
                done(false);
            }

        }

        /// <summary>
        /// Activity results are merged before open-gradable results. The second merge is skipped
        /// for Solrarel platform users.
        /// </summary>
        private void MergeRoutine(string studentId, SubscriptionVO subscription, Action complete)
        {
            // The open-gradable merge starts only inside the first merge's callback, so the two
            // requests run one after the other and complete runs after the last of them.
            MergeWithACE(studentId, subscription, () =>
            {
                if (!EndpointProxy.IsSolrarelPlatformUser)
                {
                    MergeOpenGradablesWithACE(studentId, subscription, () => { complete();});


                }
                else
                {
                    complete();
                    
                        

                }
                
            });
        }

        #endregion



        #region Public API

        /// <summary>
        /// Returns the lesson recorded by the last finishing submission and clears it, so a second
        /// call returns null until another lesson is finished.
        /// </summary>
        public LessonVO GetPendingLessonAndClear()
        {
            var tmp = FinishedLesson;
            FinishedLesson = null;
            return tmp;
        }

        /// <summary>
        /// Maps a medal gain to the tag sent to the server. MedalState.None and any other state
        /// give null, which makes StoreProgress skip the medal request.
        /// </summary>
        private static string GetMedalTag(MedalState medalDelta)
        {
            switch (medalDelta)
            {
                    case MedalState.GainedBronze: return "bronze";
                    case MedalState.GainedSilver: return "silver";
                    case MedalState.GainedGold: return "gold";
                    case MedalState.GainedGreen: return "green";
                    case MedalState.GainedBlue: return "blue";
                    default: return null;
            }
        }

        /// <summary>
        /// Does nothing for an activity set with no cached entry. Otherwise it sets the flag and
        /// rewrites the whole dictionary to disk under the current subscription.
        /// </summary>
        public void UpdateActivityMarkedStatus(string activitySetID, bool isMarked)
        {
            if (progress.ContainsKey(activitySetID))
            {
                progress[activitySetID].SetMarked(isMarked);

                SubscriptionVO currentCourse = SubscriptionProxy.instance.GetCurrentSubscription();
                ActivityProgressData.SaveToDisk(StudentProxy.instance.CurrentStudent.id, currentCourse.ExternalId, progress);
            }

        }

        /// <summary>
        /// Teachers get a fixed passed delta with no medals or points. For students, every mode
        /// except ShowPoints records a passed, unmarked attempt with score 0, while ShowPoints only
        /// reads the current state. The server submission is sent only in Standard mode.
        /// </summary>
        public ProgressDelta SubmitOpenGradable(ActivitySetVO activitySet, string responseString, float time, ActivityResultVO.DisplayMode displayMode = ActivityResultVO.DisplayMode.Standard)
        {
            // Listeners are notified before the teacher shortcut, with passed false and score -1.
            OnActivitySubmitted(activitySet, false, -1);

            if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
            {
                // In this state, we should just show star rating for teachers, no coins
                return new ProgressDelta(
                    false, true, 
                    Medal.None, Medal.None, MedalState.None, 
                    0, 0, 
                    0, 0, null
                );
            }

            var subscription = SubscriptionProxy.instance.CurrentSubscription;
            ProgressDelta delta;
            // ShowPoints skips UpdateLocalCache, so no attempt is added and both sides of the
            // delta come from the same unchanged state.
            if (displayMode != ActivityResultVO.DisplayMode.ShowPoints)
            {
                 delta = UpdateLocalCache(activitySet, 0, true, false, StudentProxy.instance.CurrentStudent.id, subscription.ExternalId);
            }
            else
            {
                // GetProgressDelta indexes progress directly, so in this mode the activity set
                // must already have a cached entry.
                delta = GetProgressDelta(activitySet);
            }

            
            var lesson = CourseProxy.instance.FindLessonForActivity(activitySet);
            // Only the last set of the lesson finishes it. For example, with 4 sets, index 3 sets
            // FinishedLesson and indexes 0 to 2 do not.
            if (lesson.activitySets.IndexOf(activitySet) == lesson.activitySets.Count - 1)
            {
                FinishedLesson = lesson;
            }

            // The duration is formatted as H:M:S without zero padding, so 3725 seconds gives
            // 1:2:5. TimeSpan.Hours is only the hour component, so whole days do not appear.
            var t = TimeSpan.FromSeconds(time);
            string timeString = string.Format("{0}:{1}:{2}", t.Hours, t.Minutes, t.Seconds);

            // The decoded text must be a JSON object, or JObject.Parse throws before anything is
            // sent.
            var responseStringDecoded = Uri.UnescapeDataString(responseString);

            Debug.Log("Response: " + responseStringDecoded);

            var deserialised = JObject.Parse(responseStringDecoded);
            JToken answers = null;
            string hybridAnswers = null;

            // External ids containing that substring in any letter case send hybridAnswers and
            // leave answers null. All other ids send the raw answers token.
            if (subscription.ExternalId.ToLower().Contains("nhynpd"))
            {
                // Attempts comes from the cache, which UpdateLocalCache has already incremented in
                // non-ShowPoints modes, so a first submission reports 1.
                int attempts = 1;

                var progressItem = progress[activitySet.ActivitySetID];
                if (progressItem != null)
                {
                    attempts = progressItem.Attempts;
                }

              
               
                // Builds an object keyed by the first activity's ID that holds answers, id,
                // activity_id (both set to that ID), score 0 and attempts.
                var hybridResponse = new JObject();
                var innerResponse = new JObject();

                innerResponse.Add("answers", deserialised.SelectToken("answers"));
                innerResponse.Add("id", new JValue(activitySet.Activities.FirstOrDefault().activityID));
                innerResponse.Add("activity_id", new JValue(activitySet.Activities.FirstOrDefault().activityID));
                innerResponse.Add("score", new JValue(0));
                innerResponse.Add("attempts", new JValue(attempts));
                hybridResponse.Add(activitySet.Activities.FirstOrDefault().activityID, innerResponse);
                
                hybridAnswers = hybridResponse.ToString();

                
            }

            else
            {
                answers = deserialised.SelectToken("answers");
            }



            Debug.Log("Sending OG activity Submission: " + activitySet.ActivitySetID + " " + timeString + " " + (deserialised.SelectToken("answers")));

            // The server call waits for the internet-check coroutine, so the delta is returned to
            // the caller before anything is sent.
            StartCoroutine(WaitForInternetCheck(() =>
            {
                if (displayMode == ActivityResultVO.DisplayMode.Standard)
                {
                    AceProxy.instance.SubmitOpenGradableActivity(subscription.ExternalId, answers, activitySet.ActivitySetID, hybridAnswers, subscription.IsHybrid, timeString, (a, b, c) =>
                    {
                        Debug.Log(a + "\n" + b + "\n" + c);
                    });
                }

            }));
                

            return delta;
        }

        /// <summary>
        /// Teacher sessions only raise their in-memory highscore. For students this updates the
        /// cache and disk and may set FinishedLesson. When a subscription exists, it also sends an
        /// optional medal, then the result, then saves player data.
        /// </summary>
        public ProgressDelta StoreProgress(ActivitySetVO activitySet, string responseString, int score, bool passed, bool marked,  float time, int itemBasedMaxScore)
        {

            // Listeners get the raw score and passed flag before any cache change.
            OnActivitySubmitted(activitySet, passed, score);


            if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
            {
                // The entry is seeded so the Max below has a value. For example, a stored 40 and a
                // score of 55 give prevHigh 40 and newHigh 55, while a score of 30 leaves both at
                // 40.
                if (!highscoresTeacher.ContainsKey(activitySet.ActivitySetID))
                {
                    highscoresTeacher.Add(activitySet.ActivitySetID, 0);
                }                    
                
                var prevHigh = GetCurrentHighscore(activitySet);
                highscoresTeacher[activitySet.ActivitySetID] = Mathf.Max(highscoresTeacher[activitySet.ActivitySetID], score);
                var newHigh = GetCurrentHighscore(activitySet);
                return new ProgressDelta(
                    false, passed, 
                    Medal.None, Medal.None, MedalState.None, 
                    prevHigh, newHigh, 
                    0, 0, null
                );
            }

            var subscription = SubscriptionProxy.instance.CurrentSubscription;
            // courseId is null when there is no current subscription. The cache is still updated
            // and saved, but nothing is sent to the server.
            var delta = UpdateLocalCache(activitySet, score, passed, marked, StudentProxy.instance.CurrentStudent.id, subscription?.ExternalId);

            // Only a delta whose PassedDelta is PassedState.Passed can finish the lesson here,
            // unlike SubmitOpenGradable, which checks only the set's position.
            if (delta.PassedDelta == PassedState.Passed)
            {
                var lesson = CourseProxy.instance.FindLessonForActivity(activitySet);
                if (lesson.activitySets.IndexOf(activitySet) == lesson.activitySets.Count - 1)
                {
                    FinishedLesson = lesson;
                }
            }

            if (subscription != null)
            {

                var t = TimeSpan.FromSeconds(time);
                string timeString = string.Format("{0}:{1}:{2}", t.Hours, t.Minutes, t.Seconds);
                Debug.Log("Sending activity result: " + activitySet.ActivitySetID + " " + score + " " + passed + " " + timeString);
                Debug.Log(responseString);
                var responseStringDecoded = Uri.UnescapeDataString(responseString);
                Debug.Log(responseStringDecoded);

                var deserialised = JObject.Parse(responseStringDecoded);
                JObject answers = null;
                // answers stays null only for an item-based challenge on a non-hybrid
                // subscription. On hybrid subscriptions, item-based sets also get score and
                // attempts written in, with attempts carrying itemBasedMaxScore. JObject.Add
                // throws if the response already has an attempts property, whereas the score
                // indexer overwrites.
                if (!(activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge) || subscription.IsHybrid)
                {
                    answers = deserialised;
                    if (subscription.IsHybrid)
                    {
                        if (activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge ||
                            activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice ||
                            activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest)
                        {
                            answers["score"] = score;
                            answers.Add("attempts", itemBasedMaxScore);
                        }

                    }
                }  
                // The tag comes from this attempt's delta and is captured before the coroutine
                // starts.
                var tag = GetMedalTag(delta.MedalDelta);
                StartCoroutine(WaitForInternetCheck(() =>
                {
                    // With a medal gain, the result is stored only in the medal call's callback,
                    // so the medal request goes first. Without a gain, the result is stored
                    // directly.
                    if (tag != null)
                    {
                        AceProxy.instance.SendActivityMedal(
                            subscription.ExternalId,
                            activitySet.ActivitySetID,
                            tag,
                            subscription.IsHybrid,
                            (f,b,o) =>
                            {
                                Debug.Log("Received response to setting medal: " + f + " " + b + " " + o);
                        
                                AceProxy.instance.StoreActivityResult(activitySet.ActivitySetID, answers, score, passed, timeString, subscription.ExternalId, subscription.IsHybrid, (x, y, z) => { });
                            });
                    }
                    else
                    {
                        AceProxy.instance.StoreActivityResult(activitySet.ActivitySetID, answers, score, passed, timeString, subscription.ExternalId, subscription.IsHybrid, (x, y, z) => { });
                    }
                    
                    // Called right after the requests are started, not from their callbacks.
                    StudentProxy.instance.SavePlayerData(true);
                }));
                
                
            }
            return delta;
        }        

        #region all hail coroutines

        /// <summary>
        /// The callback runs after the connection test finishes, whatever its outcome, since the
        /// result is not inspected here.
        /// </summary>
        private IEnumerator WaitForInternetCheck(Action callback)
        {
            yield return ApplicationController.instance.TestInternetConnection();
    

            if (callback != null)
            {
                callback();
            }

        }
        #endregion       
        
        /// <summary>
        /// Returns the first unpassed set of the current lesson, or the last set once all are
        /// passed. Returns null when there is no lesson or the lesson is empty.
        /// </summary>
        public ActivitySetVO GetCurrentActivity()
        {
            var currentLesson = GetCurrentLesson();
            if (currentLesson == null)
            {
                return null;
            }
            for (int i = 0; i < currentLesson.activitySets.Count; i++)
            {
                if (!IsActivityPassed(currentLesson.activitySets[i]))
                {
                    return currentLesson.activitySets[i];
                }
            }

            if (currentLesson.activitySets.Count > 0)
            {
                return currentLesson.activitySets[currentLesson.activitySets.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// The unit defaults to the current unit. The same first-unpassed-else-last rule applies
        /// over lessons, using the strict pass check without skipping.
        /// </summary>
        public LessonVO GetCurrentLesson(UnitVO unit = null)
        {
            if (unit == null)
            {
                unit = GetCurrentUnit();
            }
            if (unit == null)
            {
                return null;
            }
            for (int i = 0; i < unit.lessons.Count; i++)
            {
                if (!IsLessonPassed(unit.lessons[i]))
                {
                    return unit.lessons[i];
                }
            }

            if (unit.lessons.Count > 0)
            {
                return unit.lessons[unit.lessons.Count - 1];

            }

            return null;
        }

        /// <summary>
        /// First unpassed unit of the current course, or the last unit when all are passed. For
        /// teachers every unit passes, so this gives the last unit.
        /// </summary>
        public UnitVO GetCurrentUnit()
        {
            var currentCourse = CourseProxy.instance.CurrentCourse;
            
            if (currentCourse == null)
            {
                return null;
            }
            for (int i = 0; i < currentCourse.Units.Count; i++)
            {
                if (!IsUnitPassed(currentCourse.Units[i]))
                {
                    return currentCourse.Units[i];
                }
            }

            if (currentCourse.Units.Count > 0)
            {
                return currentCourse.Units[currentCourse.Units.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Null-safe on both the course and its Units list.
        /// </summary>
        public UnitVO GetFirstUnitFromCurrentCourse()
        {
            var currentCourse = CourseProxy.instance.CurrentCourse;
            if (currentCourse == null)
            {
                return null;
            }
            return currentCourse.Units?.FirstOrDefault();
        }

        /// <summary>
        /// Returns the unit after the one matching currentUnit with ==. For units A, B, C, passing
        /// B gives C; passing C, or a unit not in the course, gives null.
        /// </summary>
        public UnitVO GetNextUnit(UnitVO currentUnit)
        {
            var currentCourse = CourseProxy.instance.CurrentCourse;
            bool foundCurrentUnit = false;
            for (int i = 0; i < currentCourse.Units.Count; i++)
            {
                if (foundCurrentUnit)
                {
                    return currentCourse.Units[i];
                }

                if (currentCourse.Units[i] == currentUnit)
                {
                    foundCurrentUnit = true;
                }
            }

            return null;

        }

        /// <summary>
        /// Debug unlock and teacher sessions pass everything. Otherwise a cached entry is required,
        /// and either Passed is set or skipAttemptedActivities is true and the set is skipped.
        /// </summary>
        public bool IsActivityPassed(ActivitySetVO activitySet, bool skipAttemptedActivities = false)
        {
            if (DebugProxy.IsDebugUnlockAllActivities || UserProxy.instance.IsTeacherAsStudent || UserProxy.instance.IsTeacher)
            {
                return true;
            }
            // Without the skip flag, an activity skipped after repeated failures still counts as
            // unpassed.
            return progress.ContainsKey(activitySet.ActivitySetID) && (progress[activitySet.ActivitySetID].Passed || (skipAttemptedActivities && IsActivitySkipped(activitySet)));
        }
        
        /// <summary>
        /// Cached, not passed and Attempts at least ATTEMPTS_FORCE_SKIP. Unlike IsActivityPassed,
        /// this ignores the debug and teacher overrides.
        /// </summary>
        public bool IsActivitySkipped(ActivitySetVO activitySet)
        {
            return progress.ContainsKey(activitySet.ActivitySetID) && !progress[activitySet.ActivitySetID].Passed && !(progress[activitySet.ActivitySetID].Attempts < ATTEMPTS_FORCE_SKIP);
        }

        /// <summary>
        /// For students, only open-gradable sets can return true. An open-gradable set with no
        /// cached entry counts as marked, so IsActivityLocked does not lock it.
        /// </summary>
        public bool HasActivityBeenMarked(ActivitySetVO activitySet)
        {
            if (DebugProxy.IsDebugUnlockAllActivities || UserProxy.instance.IsTeacherAsStudent || UserProxy.instance.IsTeacher)
            {
                return true;
            }

            return activitySet.gradableType == ActivityVO.GradableType.OpenGradable && (!progress.ContainsKey(activitySet.ActivitySetID) || progress[activitySet.ActivitySetID].Marked);
        }

        /// <summary>
        /// A null lesson is not passed, but an empty lesson is, because the result starts as true.
        /// </summary>
        public bool IsLessonPassed(LessonVO lesson, bool skipAttemptedActivities = false)
        {
            if (lesson == null)
            {
                return false;
            }

            if (DebugProxy.IsDebugUnlockAllActivities || UserProxy.instance.IsTeacherAsStudent || UserProxy.instance.IsTeacher)
            {
                return true;
            }
            
            bool isPassed = true;
            for (int i = 0; i < lesson.activitySets.Count; i++)
            {
                // After the first failure the && skips the remaining IsActivityPassed calls,
                // although the loop still runs to the end.
                isPassed = isPassed && IsActivityPassed(lesson.activitySets[i], skipAttemptedActivities);
            }
            return isPassed;
        }

        /// <summary>
        /// A unit passes when all its lessons pass the strict check without skipping, so a unit
        /// with no lessons passes.
        /// </summary>
        public bool IsUnitPassed(UnitVO unit)
        {

            if (DebugProxy.IsDebugUnlockAllActivities || UserProxy.instance.IsTeacherAsStudent || UserProxy.instance.IsTeacher)
            {
                return true;
            }

            bool isPassed = true;
            for (int i = 0; i < unit.lessons.Count; i++)
            {
                isPassed = isPassed && IsLessonPassed(unit.lessons[i]);
            }
            return isPassed;
        }

        /// <summary>
        /// A null course is not passed. Otherwise every unit in course.Units must pass, and a
        /// course with no units passes.
        /// </summary>
        public bool IsCoursePassed(CourseVO course)
        {
            if (course == null)
            {
                return false;
            }

            bool isPassed = true;
            for (int i = 0; i < course.Units.Count; i++)
            {
                isPassed = isPassed && IsUnitPassed(course.Units[i]);
            }
            return isPassed;
        }

        /// <summary>
        /// A unit counts as started when it has no lessons, or when its first lesson has a passed
        /// set. Later lessons are not checked.
        /// </summary>
        public bool IsUnitStarted(UnitVO unit)
        {
            return unit.lessons.Count <= 0 || !Mathf.Approximately(GetLessonProgress(unit.lessons[0]), 0);
        }

        /// <summary>
        /// Fraction of passed sets, from 0 to 1; for example, 3 of 4 passed gives 0.75.
        /// </summary>
        public float GetLessonProgress(LessonVO lesson, bool skipAttemptedActivities = false)
        {
            int total = 0;
            for (int i = 0; i < lesson.activitySets.Count; i++)
            {
                if (IsActivityPassed(lesson.activitySets[i], skipAttemptedActivities))
                {
                    total++;
                }
            }
            
            // For an empty lesson this is 0f/0 in float, which gives NaN rather than throwing.
            return (float)total / lesson.activitySets.Count;
        }

        /// <summary>
        /// Item-based challenges earn Bronze, Silver or Gold from the aggregate score. Other sets
        /// earn one fixed medal once passed and not skipped, so a skipped set stays at Medal.None.
        /// </summary>
        public Medal GetCurrentMedal(ActivitySetVO activitySet)
        {
            Medal medal = Medal.None;
            if (activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge)
            {
                var score = GetAggregateScore(activitySet);
                medal = GetMedalForScore(activitySet, score);
            }
            else if (IsActivityPassed(activitySet) && !IsActivitySkipped(activitySet))
            {
                // Green goes to item-based practice, item-based test and open-gradable sets; Blue
                // goes to all others.
                medal = (activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice || activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest || activitySet.gradableType == ActivityVO.GradableType.OpenGradable) ? Medal.Green : Medal.Blue;
            }
            return medal;
        }

        /// <summary>
        /// Thresholds are inclusive and checked from Gold down, so the highest one met wins. With
        /// 50, 70 and 90, a score of 75 gives Silver and 49 gives None.
        /// </summary>
        public static Medal GetMedalForScore(ActivitySetVO activitySet, int score)
        {
            if (score >= activitySet.GoldThreshold)
            {
                return Medal.Gold;

            }
            if (score >= activitySet.SilverThreshold)
            {
                return Medal.Silver;
            }
            if (score >= activitySet.BronzeThreshold)
            {
                return Medal.Bronze;
            }

            return Medal.None;
        }

        /// <summary>
        /// Walks the sets in course order and returns the last set before the first unpassed one.
        /// Returns null when the very first set is unpassed, and the final set when all are passed.
        /// </summary>
        public ActivitySetVO GetActivityProgression()
        {
            var units = CourseProxy.instance.CurrentCourse.Units;
            ActivitySetVO metProgression = null;
            for (int iUnits = 0; iUnits < units.Count; iUnits++)
            {
                for (int iLessons = 0; iLessons < units[iUnits].lessons.Count; iLessons++)
                {
                    for (int iActivitySets = 0; iActivitySets < units[iUnits].lessons[iLessons].activitySets.Count; iActivitySets++)
                    {
                        if (!IsActivityPassed(units[iUnits].lessons[iLessons].activitySets[iActivitySets]))
                        {
                            if (metProgression != null)
                            {
                                Debug.Log("STORING: " + metProgression.ActivitySetID);
                            }
                            else
                            {
                                Debug.Log("NO PROGRESSION FOUND, STORING: ");
                            }
                            return metProgression;
                        }

                        metProgression = units[iUnits].lessons[iLessons].activitySets[iActivitySets];
                    }
                }
            }
            return metProgression;
        }

        /// <summary>
        /// Teacher sessions read the in-memory dictionary, seeding the entry with 0. Students read
        /// the cached Highscore, or 0 without an entry.
        /// </summary>
        public int GetCurrentHighscore(ActivitySetVO activitySet)
        {
            if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
            {
                if (!highscoresTeacher.ContainsKey(activitySet.ActivitySetID))
                {
                    highscoresTeacher.Add(activitySet.ActivitySetID, 0);
                }                    
                
                return highscoresTeacher[activitySet.ActivitySetID]; 
            }

            if (!progress.ContainsKey(activitySet.ActivitySetID))
            {
                return 0;
            }                       
            
            return ( progress[activitySet.ActivitySetID].Highscore );

        }

        /// <summary>
        /// Challenge medals are derived from this value through GetMedalForScore.
        /// </summary>
        public int GetAggregateScore(ActivitySetVO activity)
        {
            if (progress.ContainsKey(activity.ActivitySetID))
            {
                return progress[activity.ActivitySetID].AggregateScore;
            }
            return 0;
        }

        /// <summary>
        /// The three checks are cumulative: HasSilver is true for Silver or Gold, and HasBronze for
        /// Bronze, Silver or Gold. Each check recomputes the medal, so HasBronze may evaluate it
        /// three times.
        /// </summary>
        public bool HasGold(ActivitySetVO activity)
        {
            return GetCurrentMedal(activity) == Medal.Gold;
        }

        public bool HasSilver(ActivitySetVO activity)
        {
            return GetCurrentMedal(activity) == Medal.Silver || HasGold(activity);
         }

        public bool HasBronze(ActivitySetVO activity)
        {
            return GetCurrentMedal(activity) == Medal.Bronze || HasSilver(activity);
         }

        /// <summary>
        /// Tiered medals count cumulatively, so Gold counts one bronze, one silver and one gold.
        /// Positions follow the cases: Bronze fills the first slot, Blue the fourth and Green the
        /// fifth.
        /// </summary>
        public MedalCount GetTotalOwnedMedalCount(ActivitySetVO activitySet)
        {
            var medal = GetCurrentMedal(activitySet);

            switch (medal)
            {
                    case Medal.Gold:    return new MedalCount(1, 1, 1, 0, 0);
                    case Medal.Silver:  return new MedalCount(1, 1, 0, 0, 0);
                    case Medal.Bronze:  return new MedalCount(1, 0, 0, 0, 0);
                    case Medal.Blue:    return new MedalCount(0, 0, 0, 1, 0);
                    case Medal.Green:   return new MedalCount(0, 0, 0, 0, 1);
                default:                return new MedalCount(0, 0, 0, 0, 0);
            }

        }        
        
        /// <summary>
        /// Availability mirrors the medal rules in GetCurrentMedal. Mode is checked before gradable
        /// type, so an open-gradable challenge is counted as tiered.
        /// </summary>
        public MedalCount GetTotalAvailableMedalCount(ActivitySetVO activitySet)
        {
            if (activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge)
            {
                // A challenge can give all three tiered medals, which the owned count for Gold
                // also reports as 1, 1, 1.
                return new MedalCount(1, 1, 1, 0, 0);
            }
            else if (activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice || activitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest)
            {
                return new MedalCount(0, 0, 0, 0, 1);
            }

            if (activitySet.gradableType == ActivityVO.GradableType.OpenGradable)
            {
                return new MedalCount(0, 0, 0, 0, 1);
            }

            return new MedalCount(0, 0, 0, 1, 0);
        }

        /// <summary>
        /// The lesson, unit and course overloads pass the activity-level method as the function and
        /// sum through GetMedalCount.
        /// </summary>
        public MedalCount GetTotalOwnedMedalCount(LessonVO lesson)
        {
            return GetMedalCount(lesson, GetTotalOwnedMedalCount);
        }

        public MedalCount GetTotalAvailableMedalCount(LessonVO lesson)
        {
            return GetMedalCount(lesson, GetTotalAvailableMedalCount);
        }
        
        public MedalCount GetTotalOwnedMedalCount(UnitVO unit)
        {
            return GetMedalCount(unit, GetTotalOwnedMedalCount);
        }        
        
        public MedalCount GetTotalAvailableMedalCount(UnitVO unit)
        {
            return GetMedalCount(unit, GetTotalAvailableMedalCount);
        }

        public MedalCount GetTotalOwnedMedalCount(CourseVO course)
        {
            return GetMedalCount(course, GetTotalOwnedMedalCount);
        }

        public MedalCount GetTotalAvailableMedalCount(CourseVO course)
        {
            return GetMedalCount(course, GetTotalAvailableMedalCount);
        }

        /// <summary>
        /// Sums medalFunction over the lesson's sets with MedalCount's + operator; an empty lesson
        /// adds nothing.
        /// </summary>
        private MedalCount GetMedalCount(LessonVO lesson, Func<ActivitySetVO, MedalCount> medalFunction)
        {
            MedalCount medalCount = new MedalCount();
            for (int i = 0; i < lesson.activitySets.Count; i++)
            {
                 medalCount += medalFunction(lesson.activitySets[i]);
            }
            return medalCount;
        }

        /// <summary>
        /// Unit totals are the sum of the lesson totals.
        /// </summary>
        private MedalCount GetMedalCount(UnitVO unit, Func<ActivitySetVO, MedalCount> medalFunction)
        {
            MedalCount medalCount = new MedalCount();
            for (int i = 0; i < unit.lessons.Count; i++)
            {
                medalCount += GetMedalCount(unit.lessons[i], medalFunction);
            }
            return medalCount;
        }

        /// <summary>
        /// Course totals go through Levels and then each level's Units. The pass checks above use
        /// course.Units instead.
        /// </summary>
        private MedalCount GetMedalCount(CourseVO course, Func<ActivitySetVO, MedalCount> medalFunction)
        {
            MedalCount medalCount = new MedalCount();
            for (int i = 0; i < course.Levels.Count; i++)
            {
                for (int j = 0; j < course.Levels[i].Units.Count; j++)
                {
                    medalCount += GetMedalCount(course.Levels[i].Units[j], medalFunction);
                }
            }
            return medalCount;
        }


        /// <summary>
        /// Target score from the current medal. Silver and Gold both return the gold threshold, so
        /// at Gold the target stays there.
        /// </summary>
        public int NextMedalThreshold(ActivitySetVO activitySet)
        {
            return NextMedalThreshold(activitySet, GetCurrentMedal(activitySet));
        }

        /// <summary>
        /// Steps to the next Medal enum value, and returns None at Gold.
        /// </summary>
        public Medal GetNextMedal(ActivitySetVO activitySet, Medal medal)
        {
            if (medal == Medal.Gold)
                return Medal.None;
            
            return medal + 1;
        }

        /// <summary>
        /// Medals outside None to Gold, such as Blue or Green, return 0.
        /// </summary>
        public int NextMedalThreshold(ActivitySetVO activitySet, Medal medal)
        {
            switch (medal)
            {
                case Medal.None: return activitySet.BronzeThreshold;
                case Medal.Bronze: return activitySet.SilverThreshold;
                case Medal.Silver:
                case Medal.Gold: return activitySet.GoldThreshold;
                default: return 0;
            }
        }

        /// <summary>
        /// Score band for one medal, plus how far a score has progressed through it.
        /// </summary>
        public struct MedalTier
        {
            public Medal Medal { get { return medal; } }
            public float LowerBound { get { return lowerBound; } }
            public float UpperBound { get { return upperBound; } }

            /// <summary>
            /// Clamps to 0..1; for example, bounds 50 to 70 with 65 points give 0.75. For Gold both
            /// bounds are equal, so the first check returns 1 at or above it and the second returns
            /// 0 below it, never reaching InverseLerp.
            /// </summary>
            public float GetProgress(float points)
            {
                if (points >= UpperBound)
                    return 1;
                
                if (points <= LowerBound)
                    return 0;

                return Mathf.InverseLerp(LowerBound, UpperBound, points);
            }

            Medal medal;
            float lowerBound, upperBound;

            public MedalTier(Medal medal, float lowerBound, float upperBound)
            {
                this.medal = medal;
                this.lowerBound = lowerBound;
                this.upperBound = upperBound;
            }

            public override string ToString() { return medal.ToString() + " " + LowerBound + " -> " + UpperBound; }

        }

        /// <summary>
        /// Each band runs from a medal's threshold to the next one. None runs from 0 to bronze,
        /// Gold is a zero-width band, and Blue or Green fall into the None case.
        /// </summary>
        public MedalTier GetMedalTier(ActivitySetVO activitySet, Medal medal)
        {
            switch (medal)
            {
                case Medal.Bronze:
                    return new MedalTier(medal, activitySet.BronzeThreshold, activitySet.SilverThreshold);
                case Medal.Silver:
                    return new MedalTier(medal, activitySet.SilverThreshold, activitySet.GoldThreshold);
                case Medal.Gold:
                    return new MedalTier(medal, activitySet.GoldThreshold, activitySet.GoldThreshold);
                case Medal.None: default:
                    return new MedalTier(medal, 0, activitySet.BronzeThreshold);
            }
        }

        /// <summary>
        /// Open-gradable sets stay locked only until marked. Other sets unlock once the previous
        /// set is passed or skipped. The first set, or one whose IndexOf is -1, takes the lesson's
        /// lock.
        /// </summary>
        public bool IsActivityLocked(ActivitySetVO activity)
        {
            LessonVO lesson = CourseProxy.instance.FindLessonForActivity(activity);
            int activityIndex = lesson.activitySets.IndexOf(activity);

            if (activity.gradableType == ActivityVO.GradableType.OpenGradable)
            {
                return !HasActivityBeenMarked(activity);
            }

            if (activityIndex < 1)
            {
                return IsLessonLocked(lesson);
            }
            ActivitySetVO lastActivity = lesson.activitySets[activityIndex - 1];
            return !IsActivityPassed(lastActivity, true);
        }

        /// <summary>
        /// The same rule one level up: the first lesson takes the unit's lock, and later lessons
        /// need the previous lesson passed, counting skipped sets.
        /// </summary>
        public bool IsLessonLocked(LessonVO lesson)
        {
            UnitVO unit = CourseProxy.instance.FindUnitForLesson(lesson);
            int lessonIndex = unit.lessons.IndexOf(lesson);
            if (lessonIndex < 1)
            {
                return IsUnitLocked(unit);
            }
            LessonVO lastLesson = unit.lessons[lessonIndex - 1];
            return !IsLessonPassed(lastLesson, true);
        }

        /// <summary>
        /// Returns false for every unit, so the first lesson of each unit is open.
        /// </summary>
        public bool IsUnitLocked(UnitVO unit)
        {
            return false;
        }

        #endregion

        #region Service functions

        /// <summary>
        /// Snapshots highscore, passed flag and medal before applying the attempt, because after
        /// the Set and Add calls the delta would compare the new state with itself. It then saves
        /// the whole dictionary and derives the medal change.
        /// </summary>
        private ProgressDelta UpdateLocalCache(ActivitySetVO activitySet, int score, bool passed, bool marked, string studentId, string courseId)
        {            
            if (!progress.ContainsKey(activitySet.ActivitySetID))
            {
                // The first submission for a set creates its entry, so the reads below never miss.
                progress.Add(activitySet.ActivitySetID, new ActivityProgressData(activitySet.ActivitySetID));
            }

            var previousHighscore = GetCurrentHighscore(activitySet);
            var previouslyPassed = progress[activitySet.ActivitySetID].Passed;
            var previousMedal = GetCurrentMedal(activitySet);

            progress[activitySet.ActivitySetID].SetComplete(passed);
            progress[activitySet.ActivitySetID].SetMarked(marked);
            progress[activitySet.ActivitySetID].AddScore(score);
            // Each call counts one attempt, which drives the skip rule and the attempts sent for
            // hybrid open-gradables.
            progress[activitySet.ActivitySetID].AddAttempts( 1);

            ActivityProgressData.SaveToDisk(studentId, courseId, progress);

            var newHighscore = GetCurrentHighscore(activitySet);
            var newMedal = GetCurrentMedal(activitySet);

            // oldPoints is the balance before any reward. Points and their split are computed only
            // when the medal changed; otherwise delta stays 0 and the split stays null.
            var oldPoints = ItemProxy.instance.CraftPoints;
            var delta = 0;
            int[] pointsSplit = null;
            var medalDelta = ProgressDelta.GetDelta(previousMedal, newMedal);
            if (medalDelta != MedalState.None)
            {
                delta = ItemCostHelper.GetCraftPoints(previousMedal, medalDelta);
                pointsSplit = ItemCostHelper.GetCraftPointsSplit(previousMedal, medalDelta);
            }

            return new ProgressDelta(
                previouslyPassed, passed, 
                previousMedal, newMedal, medalDelta,
                previousHighscore, newHighscore, 
                oldPoints, delta, pointsSplit
            );
        }

        /// <summary>
        /// Builds a delta without changing anything, since both snapshots read the same state.
        /// </summary>
        private ProgressDelta GetProgressDelta(ActivitySetVO activitySet)
        {
            var previousHighscore = GetCurrentHighscore(activitySet);
            var newHighscore = GetCurrentHighscore(activitySet);
            var previouslyPassed = progress[activitySet.ActivitySetID].Passed;
            var passed = progress[activitySet.ActivitySetID].Passed;
            var previousMedal = GetCurrentMedal(activitySet);
            var newMedal = GetCurrentMedal(activitySet);

            var oldPoints = ItemProxy.instance.CraftPoints;
            var delta = 0;
            int[] pointsSplit = null;
            var medalDelta = ProgressDelta.GetDelta(previousMedal, newMedal);
            if (medalDelta != MedalState.None)
            {
                delta = ItemCostHelper.GetCraftPoints(previousMedal, medalDelta);
                pointsSplit = ItemCostHelper.GetCraftPointsSplit(previousMedal, medalDelta);
            }

            return new ProgressDelta(
                previouslyPassed, passed,
                previousMedal, newMedal, medalDelta,
                newHighscore, previousHighscore,
                oldPoints, delta, pointsSplit
            );
        }
        
        


        /// <summary>
        /// On Continue the server data is merged into the cache and saved; on any other action the
        /// cache is left as it is. complete runs in both cases so LoadProgress always continues.
        /// </summary>
        private void MergeWithACE(string studentId, SubscriptionVO subscription, Action complete)
        {
            AceProxy.instance.GetActivityResult(subscription.ExternalId, subscription.IsHybrid, (frontEndAction, response, data) =>
            {
                if (frontEndAction == FrontEndAction.Continue)
                {
                    ActivityProgressData.Merge(progress, data);
                    ActivityProgressData.SaveToDisk(studentId, subscription.ExternalId, progress);
                }
                
                complete();
                
            });

        }

        /// <summary>
        /// Same pattern as MergeWithACE, but for open-gradable results, merged into the same
        /// dictionary after the activity results.
        /// </summary>
        private void MergeOpenGradablesWithACE(string studentId, SubscriptionVO subscription, Action complete)
        {
            AceProxy.instance.RetrieveOpenGradableActivities(subscription.ExternalId, subscription.IsHybrid, (frontEndAction, response, data) =>
            {
                if (frontEndAction == FrontEndAction.Continue)
                {
                    ActivityProgressData.Merge(progress, data);
                    ActivityProgressData.SaveToDisk(studentId, subscription.ExternalId, progress);
                }
                
                complete();
                
            });
        }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check. Arguments are
        /// the activity set, the passed flag and the score, which is -1 for open-gradable
        /// submissions.
        /// </summary>
        public event Action<ActivitySetVO, bool, int> OnActivitySubmitted = (a, b, c) => {};

       

        #endregion
    }
}
