/*
 * Turns app events and explicit UI calls into calls on a single Analytics object, for events,
 * timings, screen views, errors and session start and end. Load subscribes handlers to other
 * proxies' events and to Unity's log callback, and Unload removes the same handlers. Every handler
 * and public Send or Register method runs its work through Guard, so a failing analytics call
 * becomes a logged warning instead of an exception in the caller. The class keeps shared state
 * between calls: a screen stack that names the current screen for errors and clicks, and nullable
 * start times that pair each Start call with its Stop call. It also keeps a list of clicked
 * buttons whose time until the user returns to the app is reported when focus comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TORLAVAN;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.UMA;
using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Reached through the static instance property, which returns the proxy from
    /// AbstractProxy.GetOrCreateProxy rather than building a new one on each access.
    /// </summary>
    public class AnalyticsTrackerProxy : AbstractLoadableProxy
    {
        /// <summary>
        /// Created only on the first Load that finds it null. Unload leaves it in place, so a later
        /// Load reuses it and does not read the user type again.
        /// </summary>
        private Analytics analytics;
        /// <summary>
        /// Set when the app loses focus and read when focus returns, to measure how long the user
        /// was away.
        /// </summary>
        private DateTime lostFocusTime;
        /// <summary>
        /// Button names whose click asked to time the user's return. Each name gets one Timing on
        /// the next focus regain, and then the list is cleared. It is null until Load runs.
        /// </summary>
        private List<string> lostFocusTrackers;
        /// <summary>
        /// Start times for paired Start and Stop timing calls. Null means no timing is running, and
        /// each Stop method sends a timing only when its field is set.
        /// </summary>
        private DateTime? tlpStartTime;
        private DateTime? annotationsStartTime;
        private DateTime? avatarEditingStartTime;

        // Store screen stack (last screen is the one to send in screen view )
        private List<string> currentScreen = new List<string>();

        // Store errors that were already sent
        private HashSet<string> errorStackTraceSentCache = new HashSet<string>();

        /// <summary>
        /// The avatar category being viewed since previousCategoryDateTime. The next category
        /// switch closes its span and adds that span to avatarEditingSubMenus.
        /// </summary>
        private string currentCategory;
        private DateTime? previousCategoryDateTime;
        /// <summary>
        /// Whole seconds spent in each lowercased avatar category. They are sent and cleared by
        /// SendStopAvatarEditingTiming.
        /// </summary>
        private Dictionary<string, int> avatarEditingSubMenus = new Dictionary<string, int>();
        private DateTime? islandRoadmingStartTime;
        private DateTime? userProfileProgressStartTime;

        private bool openedFilterSelection;
        private bool openedFilterActivity;
        /// <summary>
        /// Makes Load idempotent so handlers are not subscribed twice. Unload resets it so that the
        /// next Load subscribes again.
        /// </summary>
        private bool wasLoaded = false;


        public static AnalyticsTrackerProxy instance
        {
            get { return AbstractProxy.GetOrCreateProxy<AnalyticsTrackerProxy>(); }
        }


        /// <summary>
        /// Only the first call after construction or after Unload does anything. It loads the base,
        /// creates the tracker list and the Analytics object, and subscribes every handler. Repeat
        /// calls return without effect.
        /// </summary>
        public override void Load()
        {
            if (!wasLoaded)
            {
                base.Load();
                lostFocusTrackers = new List<string>();
                if (analytics == null)
                {
                    // The user type is read once, at load time. Sessions started later in OnLogin
                    // pass their own user type.
                    analytics = new Analytics(new AnalyticsCache(), GetUserType(), this);
                }

                UserProxy.instance.EventLogin += OnLogin;
                UserProxy.instance.EventLogout += OnLogout;
                ClassLessonProxy.instance.OnLessonChanged += OnLessonChanged;
                ClassLessonProxy.instance.OnActivityChanged += OnActivityChanged;
                StudentModuleProxy.instance.OnActivityChanged += OnActivityChangedForStudent;
                StudentModuleProxy.instance.OnUnitChanged += OnUnitChangedForStudent;
                StudentProgressProxy.instance.OnActivitySubmitted += OnActivitySubmitted;
                ManifestProxy.instance.OnCourseSelected += OnCourseSelected;
                ItemProxy.instance.craftPointsUpdatedEvent += OnCraftPointsUpdatedEvent;
                // Every Unity log message now reaches OnLog, which filters for errors and
                // exceptions.
                Application.logMessageReceived += OnLog;
                ApplicationFocusProxy.instance.OnFocusChanged += OnFocusChange;

                wasLoaded = true;
            }
        }

        /// <summary>
        /// Student is checked first, so a user flagged as both student and teacher is reported as
        /// Student.
        /// </summary>
        Analytics.UserType GetUserType()
        {
            if (UserProxy.instance.IsStudent)
                return Analytics.UserType.Student;

            else if (UserProxy.instance.IsTeacher)
                return Analytics.UserType.Teacher;

            else
                return Analytics.UserType.Unknown;
        }

        /// <summary>
        /// Removes exactly the subscriptions that Load added and drops any pending return trackers.
        /// It does not touch the analytics object, the screen stack or the error cache.
        /// </summary>
        public void Unload()
        {
			lostFocusTrackers = new List<string>();
            UserProxy.instance.EventLogin -= OnLogin;
            UserProxy.instance.EventLogout -= OnLogout;
            ClassLessonProxy.instance.OnLessonChanged -= OnLessonChanged;
            ClassLessonProxy.instance.OnActivityChanged -= OnActivityChanged;
            StudentModuleProxy.instance.OnActivityChanged -= OnActivityChangedForStudent;
            StudentModuleProxy.instance.OnUnitChanged -= OnUnitChangedForStudent;
            StudentProgressProxy.instance.OnActivitySubmitted -= OnActivitySubmitted;
            ManifestProxy.instance.OnCourseSelected -= OnCourseSelected;
            ItemProxy.instance.craftPointsUpdatedEvent -= OnCraftPointsUpdatedEvent;
            Application.logMessageReceived -= OnLog;
            ApplicationFocusProxy.instance.OnFocusChanged -= OnFocusChange;
            wasLoaded = false;
        }

        /// <summary>
        /// Runs the given action and logs any exception as a warning instead of passing it on.
        /// </summary>
        /// <param name="func"></param>
        private void Guard(Action func)
        {
            // Because OnLog reacts only to Error and Exception messages, the warning logged here
            // does not feed back into OnLog. That keeps a failing analytics call from looping
            // through the log callback.
            try
            {
                func();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Analytics] Error while sending analytics: " + e + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns the top of the screen stack, or "No screen" when the stack is empty.
        /// </summary>
        string GetCurrentScreen()
        {
            if (currentScreen.Count > 0)
                return currentScreen[currentScreen.Count - 1];

            return "No screen";
        }
#region Setup
        void OnActivitySubmitted(ActivitySetVO activity, bool passed, int score)
        {
            // Only passed and score reach the analytics call; the activity argument is not
            // forwarded.
            Guard(() => { analytics.CompleteActivity(passed, score); });
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            Guard(() =>
            {
                // Logs of any other type, including Guard's own warnings, are ignored.
                if (type == LogType.Error || type == LogType.Exception)
                {
                    // Deduplication is keyed on the stack trace alone, so a repeat of the same
                    // trace with a different message is dropped. The cache is never cleared, so
                    // each distinct trace is sent at most once per proxy.
                    if (errorStackTraceSentCache.Contains(stackTrace))
                    { // It's been logged, don't log it again.
                        return;
                    }
                    else { // It's new, let log it.
                        errorStackTraceSentCache.Add(stackTrace);
                        string screenName = GetCurrentScreen();
                        // The last argument is the zero-based position of this trace in send
                        // order. The first new error sends "0" and the second sends "1".
                        analytics.SendError(type, condition, screenName, stackTrace, (errorStackTraceSentCache.Count - 1).ToString()??"");
                    }
                }
            });
        }

        /// <summary>
        /// A null activity clears the activity in analytics. A passed flag is computed only for
        /// students, so teachers always report false.
        /// </summary>
        void SetActivity(ActivitySetVO activitySet)
        {
            if (activitySet == null)
            {
                analytics.SetActivity(null, null, false, null);
                return;
            }

            bool passed = UserProxy.instance.IsStudent && StudentProgressProxy.instance.IsActivityPassed(activitySet, false);
            analytics.SetActivity(activitySet.Title, activitySet.ActivitySetID, passed, activitySet.gradableType.ToString());
        }

        /// <summary>
        /// Same pattern as SetActivity: null clears the lesson, and only students can report
        /// passed.
        /// </summary>
        void SetLesson(LessonVO lesson)
        {
            if (lesson == null)
            {
                analytics.SetLesson(null, null, false);
                return;
            }

            bool passed = UserProxy.instance.IsStudent && StudentProgressProxy.instance.IsLessonPassed(lesson, false);
            analytics.SetLesson(lesson.title, lesson.lessonID, passed);
        }

        /// <summary>
        /// Null clears the unit. The asset ID is forwarded along with the title and ID.
        /// </summary>
        void SetUnit(UnitVO unit)
        {
            if (unit == null)
            {
                analytics.SetUnit(null, null, null, false);
                return;
            }

            bool passed = UserProxy.instance.IsStudent && StudentProgressProxy.instance.IsUnitPassed(unit);
            analytics.SetUnit(unit.title, unit.unitID, unit.assetID, passed);
        }

        /// <summary>
        /// Null clears the course. Only students report passed.
        /// </summary>
        void SetCourse(CourseVO course)
        {
            if (course == null)
            {
                analytics.SetCourse(null, null, false);
                return;
            }

            bool passed = UserProxy.instance.IsStudent && StudentProgressProxy.instance.IsCoursePassed(course);
            // The course name comes from the first bundle's DisplayName and is null when Bundle is
            // null or empty. Subscription itself is dereferenced without a null check.
            analytics.SetCourse(course.Subscription.Bundle?.FirstOrDefault()?.DisplayName, course.Subscription.ExternalId, passed);
        }

        void OnActivityChanged(ActivitySetVO activitySet)
        {
            Guard(() => { SetActivity(activitySet); });
        }

        /// <summary>
        /// On the student path the lesson is set before the activity. On the class path,
        /// OnLessonChanged sets the unit before the lesson.
        /// </summary>
        void OnActivityChangedForStudent(LessonVO lesson, ActivitySetVO activitySet)
        {
            Guard(() =>
            {
                SetLesson(lesson);
                SetActivity(activitySet);
            });
        }

        void OnUnitChangedForStudent(UnitVO unit)
        {
            Guard(() => { SetUnit(unit); });
        }

        void OnLessonChanged(UnitVO unit, LessonVO lesson)
        {
            Guard(() =>
            {
                SetUnit(unit);
                SetLesson(lesson);
            });
        }

        void OnCourseSelected(CourseVO course)
        {
            Guard(() => { SetCourse(course); });
        }

        /// <summary>
        /// Logout ends the analytics session; OnLogin starts a new one.
        /// </summary>
        void OnLogout()
        {
            Guard(analytics.EndSession);
        }

        public void OnCraftPointsUpdatedEvent(int newCraftPoints, int changedAmount, bool receivedFromServer)
        {
            // Only changes made locally are reported. Updates that came from the server return
            // early.
            Guard(() =>
            {
                if (receivedFromServer)
                    return;

                Debug.Log($"[Analytics] CraftPointUpdatedEvent - NewCraftPoints:{newCraftPoints} - ChangedAmount:{changedAmount}");
                // Arguments are positional. The nulls fill the unused slots so that newCraftPoints
                // and changedAmount land in the two numeric slots near the end, and -1 marks the
                // value slot as unused, as in RegisterButtonClick.
                analytics.Event("craftpoints", "updated", "Craft Points Updated", -1, null, null, null, false, null, null, null, null, null, null, null, newCraftPoints, changedAmount);
            });
        }

        public void SendAvatarItemChanged(UMAItemCategory category, string name, bool bought)
        {
            // The item category, item name and bought flag go into later positional slots after
            // the unused ones.
            Guard(() => { analytics.Event("avatar", "changeitem", "Item changed", -1, null, null, null, false, null, null, null, category.ToString(), name, bought); });
        }

        public void SendAvatarNotEnoughPointsForItem(UMAItemCategory category, string name, int price, int currentCraftPoints)
        {
            Guard(() => { analytics.Event("avatar", "notenoughpoints", "Not Enough Points", -1, null, null, null, false, null, null, null, category.ToString(), name, null, price, currentCraftPoints); });
        }

        void OnLogin(bool success, string message, string payload)
        {
            Guard(() =>
            {
                // A session starts only on a successful login. The user type here has two
                // outcomes, so any non-student is reported as Teacher, unlike GetUserType.
                if (success)
                    analytics.StartSession(UserProxy.instance.activeUserID, UserProxy.instance.IsStudent ? Analytics.UserType.Student : Analytics.UserType.Teacher);
            });
        }

        /// <summary>
        /// On focus loss this records the time. On regain it sends one "button"/"return" Timing per
        /// registered tracker with the seconds away, then clears the list, so each click is timed
        /// at most once.
        /// </summary>
        void OnFocusChange(bool focused)
        {
            Guard(() =>
            {
                if (focused)
                {
                    // TotalMilliseconds divided by 1000 gives fractional seconds: 12,500 ms away
                    // becomes 12.5.
                    var outOfApplicationTimeSpan = (float)((DateTime.Now - lostFocusTime).TotalMilliseconds / 1000);
                    Debug.Log("[Analytics] User returned! Time it took to return is " + outOfApplicationTimeSpan.ToString() + " seconds.");
                    foreach (var identifier in lostFocusTrackers)
                    {
                        Debug.Log("[Analytics] Notifying tracker " + identifier + " that user returned.");
                        analytics.Timing("button", "return", identifier, outOfApplicationTimeSpan);
                    }

                    lostFocusTrackers.Clear();
                }
                else
                {
                    lostFocusTime = DateTime.Now;
                    Debug.Log("[Analytics] User lost focus; Tracking user return.");
                }
            });
        }

        public string BoolToString(bool value)
        {
            if (value)
                return "true";
            else
                return "false";
        }

        public int BoolToInt(bool value)
        {
            if (value)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Pushes the screen onto the stack before sending it. Duplicates are allowed, so the same
        /// screen can appear several times.
        /// </summary>
        public void RegisterScreenView(string screenName, string extraText = null, string buttonText = null)
        {
            Guard(() => {
                currentScreen.Add(screenName);
                analytics.ScreenView(screenName, extraText, buttonText);
            }); 
        }

        /// <summary>
        /// Removes the most recent occurrence of the name, which need not be the top, then re-sends
        /// whatever is now on top. For example, closing Map in [Home, Map, Settings] leaves [Home,
        /// Settings] and sends Settings. An empty stack does nothing, and an unknown name only logs
        /// a warning.
        /// </summary>
        public void CloseOverlayScreen(string screenName)
        {
            Guard(() =>
            {
                if (currentScreen.Count > 0)
                {
                    int index = currentScreen.LastIndexOf(screenName);
                    if (index == -1)
                    {
                        Debug.LogWarning($"[Analytics] Screen list does not contain '{screenName}'!");
                        return;
                    }

                    // Remove last screen from list
                    currentScreen.RemoveAt(index);
                    // When the last screen is removed, this sends "No screen".
                    analytics.ScreenView(GetCurrentScreen());
                }
            });
        }

        public void RegisterButtonClick(string buttonName, int buttonValue = -1, string buttonValueString = null, bool trackUserReturnToApp = false)
        {
            Guard(() =>
            {
                // The screen is read before anything is sent, so the click is attributed to the
                // screen currently on top.
                string screenName = GetCurrentScreen();

                // A numeric value without a string form is stringified, so 3 becomes "3". An
                // explicit string is kept as given, and -1 leaves it null.
                if (buttonValue != -1 && buttonValueString == null)
                    buttonValueString = buttonValue.ToString();

                // The click event is sent before tracker registration, so even a duplicate tracker
                // request still records the click.
                analytics.Event("button", "click", buttonName, buttonValue, null, null, null, false, null, null, null, null, null, null, null, null, null, screenName, buttonValueString);
                if (trackUserReturnToApp)
                {
                    // Each button name is tracked once until the next focus regain clears the
                    // list. A second request only warns.
                    if (lostFocusTrackers.Contains(buttonName))
                    {
                        Debug.LogWarning("[Analytics] Focus tracker already activated for " + buttonName + ".");
                        // This return skips only the final debug log; the event has already been
                        // sent.
                        return;
                    }
                    else
                        lostFocusTrackers.Add(buttonName);

                    Debug.Log("[Analytics] Focus tracking for " + buttonName + " activated.");
                }

                Debug.Log("[Analytics] ButtonClick name: " + buttonName + "; Value: " + buttonValue + "; ValueString: " + buttonValueString + ";");
            });
        }

        public void SendLoginMethod(bool usedRememberMe)
        {
            // The label tells whether the login used remember-me or the login screen.
            Guard(() => { analytics.Event("login", "login", usedRememberMe ? "Logged in via remember me" : "Logged in via screen"); });
        }

        public void SendLoginFailed(string error)
        {
            // The error text is sent unchanged as the event label.
            Guard(() => { analytics.Event("login", "failed", error); });
        }

        public void SendActivateClassAfterLogin()
        {
            Guard(() => { analytics.Event("classcode", "activateOwnAccord", "Class Joined Own Accord"); });
        }

        public void SendActivateClass(bool activated)
        {
            Guard(() =>
            {
                // Activating a class and skipping activation share a category but use different
                // actions.
                if (activated)
                    analytics.Event("classcode", "activate", "Class Code Activated");
                else
                    analytics.Event("classcode", "skip", "Skip Class Code Activation");
            });
        }

        public void SendActivationCodeEntered(bool valid)
        {
            // The validity flag occupies the boolean slot that other calls fill with false.
            Guard(() => { analytics.Event("activation", "activationkeyentered", "Activation Key Entered", -1, null, null, null, valid); });
        }

        public void SendActivationCodeActivated()
        {
            Guard(() => { analytics.Event("activation", "activationkeyactivated", "Activation Key Activated"); });
        }
        
        public void SendActivationCodeConfirmCancel()
        {
            Guard(() => { analytics.Event("button", "click", "Cancel Subscription Confirmation."); });
        }

        public void SendResolutionOnStart(string resolution)
        {
            // The resolution string sits in the last positional slot. Every slot before it is left
            // null or default.
            Guard(() => { analytics.Event("settings", "start", "resolution", -1, null, null, null, false, null, null, null, null, null, null, null, null, null, null, null, resolution); });
        }

        public void SendResolutionOnChange(string resolution)
        {
            Guard(() => { analytics.Event("settings", "change", "resolution", -1, null, null, null, false, null, null, null, null, null, null, null, null, null, null, null, resolution); });
        }

        // In case we want to track the teacher's behaviour of sending rewards to
        // students, it would be interesting to check how big the teams were that were being rewarded 
        // It would be bizarre for them to send multiple rewards to multiple teams at once.
        // So lets simply track the amount of teams that were being selected when sending the reward.

        public void SendTeacherRewardTeamSize(int teamSize)
        {
            // The team count goes in the numeric value slot instead of the usual -1.
            Guard(() => { analytics.Event("teacherrewards", "sendrewards", "Number of Teams", teamSize); });
        }

        public void SendStartIslandRoamingTiming()
        {
            // Start overwrites any timing already running, so only the latest Start is measured.
            Guard(() =>
            {
                islandRoadmingStartTime = DateTime.Now;
                Debug.Log("[Analytics] Send Start User Island Roaming Timing");
                analytics.Event("content", "start", "islandroaming", -1);
            });
        }

        public void SendStopIslandRoamingTiming()
        {
            Guard(() =>
            {
                // A Stop without a prior Start sends nothing. Clearing the field afterwards means
                // a second Stop also sends nothing.
                if (islandRoadmingStartTime != null)
                {
                    // Subtracting a nullable DateTime gives a nullable TimeSpan. The cast succeeds
                    // because of the null check above.
                    var differenceBetweenDates = (TimeSpan)(DateTime.Now - islandRoadmingStartTime);
                    Debug.Log($"[Analytics] Send Stop Island Roaming Timing with {differenceBetweenDates.TotalSeconds} seconds");

                    analytics.Timing("content", "end", "islandroaming", (float)differenceBetweenDates.TotalSeconds);
                }

                islandRoadmingStartTime = null;
            });
        }

        public void SendStartUserProfileProgressTiming()
        {
            // Same start pattern as island roaming, using its own start field.
            Guard(() =>
            {
                userProfileProgressStartTime = DateTime.Now;
                Debug.Log("[Analytics] Send Start User Profile Progress Timing");
                analytics.Event("content", "start", "userprofileprogress", -1);
            });
        }

        public void SendStopUserProfileProgressTiming()
        {
            Guard(() =>
            {
                // Sends the elapsed fractional seconds only when a start was recorded, then always
                // resets the start.
                if (userProfileProgressStartTime != null)
                {
                    var differenceBetweenDates = (TimeSpan)(DateTime.Now - userProfileProgressStartTime);
                    Debug.Log($"[Analytics] Send Stop User Profile Progress Timing with {differenceBetweenDates.TotalSeconds} seconds");

                    analytics.Timing("content", "end", "userprofileprogress", (float)differenceBetweenDates.TotalSeconds);
                }

                userProfileProgressStartTime = null;
            });
        }

        public void SendStartAvatarEditingTiming()
        {
            Guard(() =>
            {
                // Starts the overall editor timing. Per-category time is collected separately
                // through SendStartAvatarEditingTimingPerCategory.
                avatarEditingStartTime = DateTime.Now;
                Debug.Log("[Analytics] Send Start Avatar Editor Timing");
                analytics.Event("content", "start", "avatareditor", -1);
            });
        }

        public void SendStopAvatarEditingTiming(CharacterGender gender, CharacterGuide guide, bool firstAvatarEdit,
            bool? changedDefaultGender = null)
        {
            Guard(() =>
            {
                // The overall timing also carries the gender, guide, first-edit flag and optional
                // default-gender change.
                if (avatarEditingStartTime != null)
                {
                    var differenceBetweenDates = (TimeSpan)(DateTime.Now - avatarEditingStartTime);
                    var firstEditText = firstAvatarEdit ? "For The First Time" : "";
                    Debug.Log($"[Analytics] Send Stop Avatar Editing {firstEditText} Timing with {differenceBetweenDates.TotalSeconds} seconds");

                    analytics.Timing("content", "end", "avatareditor", (float)differenceBetweenDates.TotalSeconds,
                        gender.ToString(), guide.ToString(), firstAvatarEdit, changedDefaultGender);
                }

                avatarEditingStartTime = null;
                // Per-category totals are flushed even when no overall start was recorded. Only
                // time already folded in by category switches is included, and currentCategory and
                // its start time are left unchanged.
                foreach (var subMenu in avatarEditingSubMenus)
                {
                    Debug.Log($"[Analytics] Send Stop Avatar Editing Timing for category '{subMenu.Key}' with {subMenu.Value} seconds");
                    analytics.Timing("content", "end", $"avatareditor_{subMenu.Key}", subMenu.Value);
                }

                avatarEditingSubMenus.Clear();
            });
        }

        /// <summary>
        /// Each call closes the previous category's span and adds its whole seconds, truncated,
        /// before starting the new one. For example, switching to Hair at 0 s and then to Eyes at
        /// 7.9 s adds 7 to "hair". The first call only records the start.
        /// </summary>
        public void SendStartAvatarEditingTimingPerCategory(string newCategory)
        {
            Guard(() =>
            {
                if (previousCategoryDateTime != null)
                {
                    // Lowercasing merges categories whose names differ only in case.
                    var category = currentCategory.ToString().ToLower();
                    var differenceBetweenSimple = (TimeSpan)(DateTime.Now - previousCategoryDateTime);

                    if (!avatarEditingSubMenus.ContainsKey(category))
                        avatarEditingSubMenus.Add(category, (int)differenceBetweenSimple.TotalSeconds);
                    else
                        avatarEditingSubMenus[category] += (int)differenceBetweenSimple.TotalSeconds;

                    Debug.Log($"[Analytics] Updated category : {category} with {(int)differenceBetweenSimple.TotalSeconds}");
                }

                currentCategory = newCategory;
                previousCategoryDateTime = DateTime.Now;
            });
        }

        public void SendStartAnnotationsTiming()
        {
            // Same start pattern as the other timings, using annotationsStartTime.
            Guard(() =>
            {
                annotationsStartTime = DateTime.Now;
                Debug.Log("[Analytics] Send Start Annotations Timing");
                analytics.Event("content", "start", "annotations", -1);
            });
        }

        public void SendStopAnnotationsTiming()
        {
            Guard(() =>
            {
                // Sends annotation time only when a start was recorded, then resets the start.
                if (annotationsStartTime != null)
                {
                    var differenceBetweenDates = (TimeSpan)(DateTime.Now - annotationsStartTime);
                    Debug.Log($"[Analytics] Send Stop Annotations Timing with {differenceBetweenDates.TotalSeconds} seconds");

                    analytics.Timing("content", "end", "annotations", (float)differenceBetweenDates.TotalSeconds);
                }

                annotationsStartTime = null;
            });
        }

        public void SendStartTapAndTeachTiming()
        {
            Guard(() =>
            {
                // tlpStartTime holds the Tap and Teach start.
                tlpStartTime = DateTime.Now;
                Debug.Log("[Analytics] Send Start Tap And Teach Timing");
                analytics.Event("content", "start", "tapandteach", -1);
            });
        }

        public void SendStopTapAndTeachTiming()
        {
            Guard(() =>
            {
                // Reports Tap and Teach duration only when a start was recorded, then resets the
                // start.
                if (tlpStartTime != null)
                {
                    var differenceBetweenDates = (TimeSpan)(DateTime.Now - tlpStartTime);
                    Debug.Log($"[Analytics] Send Stop Tap And Teach Timing with {differenceBetweenDates.TotalSeconds} seconds");

                    analytics.Timing("content", "end", "tapandteach", (float)differenceBetweenDates.TotalSeconds);
                }

                tlpStartTime = null;
            });
        }

        public void SendTapAndTeachFilterSelect(string filter)
        {
            // The filter string goes in the seventh positional slot.
            Guard(() => { analytics.Event("tapandteach", "filter", "Tap and Teach Filter", -1, null, null, filter); });
        }

        public void SendStartTapAndTeachLessonIsHighlighted(LessonVO lesson)
        {
            // The lesson ID is embedded in the label, so the lesson must be non-null or Guard logs
            // a warning instead of sending.
            Guard(() => { analytics.Event("button", "click", "Highlight : " + lesson.lessonID, -1); });
        }

        public void SendTapAndTeachTimer(int totalSeconds)
        {
            Guard(() =>
            {
                // The timer length in seconds goes in the sixth positional slot.
                analytics.Event("timer", "start", "Tap and Teach Timer", -1, null, totalSeconds);
            });
        }

        public void SendTestEvent()
        {
            Guard(() =>
            {
                analytics.Event("test", "testevent", "Test Event", -1);
            });
        }

        internal void SendCacheCallbackFailed(HttpStatusCode httpResponseCode, string eventLabel)
        {
            Guard(() =>
            {
                // The action combines the numeric code and the enum name, so 404 becomes "404 -
                // NotFound".
                analytics.Event("failedcachecallback", ((int)httpResponseCode).ToString() + " - " + httpResponseCode.ToString(), eventLabel);
            });
        }

        public void TrackDiscSpaceError(string errorCode)
        {
            Guard(() =>
            {
                // The error code is sent as the label, with -1 as an unused value.
                analytics.Event("error", "disk space", errorCode, -1);
            });
        }
        #endregion
    }
}
