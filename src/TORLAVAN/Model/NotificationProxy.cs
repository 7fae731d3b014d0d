/*
 * Collects teacher feedback notifications from the backend for the current class, keeps them in a
 * shared list, and can turn one into a review launch of its activity set. LoadNotification keeps
 * only entries whose content unit matches a class subscription and reports them through a static
 * callback. LaunchActivityForNotification switches subscription and finds the lesson and activity
 * set by substring matches. LoadAnswers and LoadOpenGradableAnswers fetch graded answers into
 * currentNotification, the state they share, and each reports through a (loadComplete, success)
 * callback. NotificationVO mirrors the backend record and stores its grading as an integer.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.ActivityResult;
using UnityEngine;

namespace TORLAVAN.Model
{
    public class NotificationProxy : AbstractLoadableProxy
    {
        public delegate void OnLoadNotificationCompleteDelegate(List<NotificationVO> notification, int unreadNotificationCount);
        public LessonVO currentLesson = null;
        public List<NotificationVO> notificationsList = null;
        /// <summary>
        /// Static, so one handler is shared by every caller; it is invoked only after a load leaves
        /// the list non-empty.
        /// </summary>
        public static OnLoadNotificationCompleteDelegate onLoadNotificationComplete = null;
        /// <summary>
        /// Holds the notification whose answers are loaded. LoadAnswers reads it, and
        /// LoadOpenGradableAnswers replaces it with a fresh empty record.
        /// </summary>
        public NotificationVO currentNotification = null;

        public static NotificationProxy instance
        {
            get { return GetOrCreateProxy<NotificationProxy>(); }
        }

        void Start()
        {
            // The list exists only from Start on; before that it is null, which ClearNotifications
            // tolerates through its null check.
            notificationsList = new List<NotificationVO>();
        }

        public List<NotificationVO> GetNotificationList()
        {
            return notificationsList;
        }

        public void ClearNotifications()
        {
            notificationsList?.Clear();
        }

        /// <summary>
        /// Shows the optional loader object and requests notifications for the current class. When
        /// the response arrives, the loader is destroyed if it is still active in the hierarchy,
        /// whatever the outcome.
        /// </summary>
        public void LoadNotification(bool isStudent, GameObject notificationLoader)
        {
            if (notificationLoader != null)
            {
                notificationLoader?.SetActive(true);
            }
            //Retreives Notifications (activity Set with feedback)
            AceProxy.instance.GetNotifications(ClassProxy.instance.CurrentClass.ClassId, isStudent, SubscriptionProxy.instance.GetCurrentSubscription().IsHybrid, (desiredAction, response, data) =>
            {
                if (notificationLoader != null && notificationLoader.activeInHierarchy)
                {
                    UnityEngine.Object.Destroy(notificationLoader);
                }
                if (desiredAction == BackendProxy.FrontEndAction.Continue)
                {
                    // A Continue response without data ends here, and the completion callback is
                    // not invoked.
                    if (data == null)
                    {
                        return;
                    }

                    // Each element of the result array becomes one NotificationVO.
                    List<JToken> notifications = data.SelectTokens("$.result[*]").ToList();
                    List<SubscriptionVO> subscriptions = SubscriptionProxy.instance.GetCurrentClassSubscriptions();

                    foreach (JToken notification in notifications)
                    {
                        NotificationVO notificationVO = notification.ToObject<NotificationVO>();
                        // Kept only if some class subscription's ExternalId contains the content
                        // unit id as a substring, matched by containment rather than equality.
                        if (subscriptions.Count(s => s.ExternalId.Contains(notificationVO.contentUnitId)) != 0)
                        {
                            // Entries are appended to what the list already holds, so earlier
                            // results stay unless ClearNotifications runs first.
                            notificationsList.Add(notificationVO);

                            // A graded notification also sets its activity set as marked in the
                            // student progress.
                            if (notificationVO.IsGraded())
                            {
                                StudentProgressProxy.instance.UpdateActivityMarkedStatus(notificationVO.activitySetId, notificationVO.IsGraded());
                            }
                        }
                    }

                    if (notificationsList.Count > 0)
                    {
                        Debug.Log("OG Count:" + notificationsList.Count);
                        onLoadNotificationComplete?.Invoke(notificationsList, GetUnreadNotificationCount(notificationsList));
                    }
                }
            });
        }

        /// <summary>
        /// Counts notifications that are graded (isGraded equal to 2) and not yet viewed. For
        /// example, isGraded 2, 2, 1 with isViewed false, true, false gives 1.
        /// </summary>
        public static int GetUnreadNotificationCount(List<NotificationVO> notifications)
        {
            return notifications.Count(n => n.IsGraded() && n.isViewed == false);
        }

        /// <summary> Sorts the notifications list so that unviewed notifications appear first </summary>
        public static void SortNotifications(ref List<NotificationVO> notifications)
        {
            notifications = notifications
                .OrderByDescending(s => s.isViewed).ToList();
        }

        /// <summary>
        /// Takes the first subscription whose ExternalId contains the content unit id and activates
        /// it. When activation calls back, it scans the current course for a lesson whose id
        /// contains lessonRefId, then for an activity set in it whose id contains activitySetId.
        /// </summary>
        public void LaunchActivityForNotification(NotificationVO notificationVO)
        {
            List<SubscriptionVO> subscriptions = SubscriptionProxy.instance.GetSubscriptions();

            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i].ExternalId.Contains(notificationVO.contentUnitId))
                {
                    SubscriptionProxy.instance.SetActiveSubscription(subscriptions[i], (success) =>
                    {
                        for (int j = 0; j < CourseProxy.instance.CurrentCourse.Lessons.Count; j++)
                        {
                            if (CourseProxy.instance.CurrentCourse.Lessons[j].lessonID.Contains(notificationVO.lessonRefId))
                            {
                                for (int k = 0; k < CourseProxy.instance.CurrentCourse.Lessons[j].activitySets.Count; k++)
                                {
                                    if (CourseProxy.instance.CurrentCourse.Lessons[j].activitySets[k].ActivitySetID.Contains(notificationVO.activitySetId))
                                    {
                                        currentLesson = CourseProxy.instance.CurrentCourse.Lessons[j];

                                        if (notificationVO.IsGraded())
                                        {
                                            StudentProgressProxy.instance.UpdateActivityMarkedStatus(CourseProxy.instance.CurrentCourse.Lessons[j].activitySets[k].ActivitySetID, notificationVO.IsGraded());
                                        }

                                        // Only the first matching activity set is launched, in
                                        // student review mode with the result control bar overlay;
                                        // the return ends both loops.
                                        StudentModuleProxy.instance.LaunchActivity(CourseProxy.instance.CurrentCourse.Lessons[j].activitySets[k], typeof(OverlayActivityResultControlbar), ViewMode.StudentReview);
                                        return;
                                    }
                                }
                            }
                        }
                    });
                    // Returns right after requesting activation, so later subscriptions are not
                    // tried even if the callback finds no lesson.
                    return;
                }
            }
        }

        public void UpdateNotificationViewStatus(NotificationVO notificationVO)
        {
            // isViewed changes only after a Continue response, so until the request returns the
            // notification still counts as unread.
            AceProxy.instance.UpdateActivityStatus(notificationVO.userAssessmentId, SubscriptionProxy.instance.GetCurrentSubscription().IsHybrid, (desiredAction, response, responseData) =>
            {
                if (desiredAction == BackendProxy.FrontEndAction.Continue)
                {
                    notificationVO.isViewed = true;
                }
            });
        }

        /// <summary>
        /// Answers already attached to currentNotification are reused, reporting (true, true) at
        /// once. Otherwise it fetches graded activities for that notification's content unit, which
        /// requires currentNotification to be set. Every backend reply reports loadComplete true,
        /// and success is true only when the parsed TeacherScoreVO has answers.
        /// </summary>
        public void LoadAnswers(string activityId, string activitySetId, Action<bool, bool> OnComplete)
        {
            bool loadComplete = false;
            bool success = false;
            if (currentNotification?.teacherScoreVO?.Answers != null)
            {
                success = loadComplete = true;
                OnComplete(loadComplete, success);
                return;
            }
                AceProxy.instance.RetrievePreviousGradedActivities(currentNotification.contentUnitId, SubscriptionProxy.instance.GetCurrentSubscription().IsHybrid, (desiredAction, response, data) =>
                {
                    Debug.Log("Answer Load Complete");
                    loadComplete = true;
                    if (desiredAction == BackendProxy.FrontEndAction.Continue && data != null)
                    {
                        TeacherScoreVO teacherScoreVO = new TeacherScoreVO(data, activityId, activitySetId);
                        if (teacherScoreVO != null && teacherScoreVO.Answers != null)
                        {
                            // A successful load also sends the viewed status when the notification
                            // was still unread.
                            if (!currentNotification.isViewed)
                            {
                                UpdateNotificationViewStatus(currentNotification);
                            }

                            success = true;
                            currentNotification.teacherScoreVO = teacherScoreVO;
                            OnComplete(loadComplete, success);
                        }
                        else
                        {
                            OnComplete(loadComplete, success);
                        }

                    }
                    else
                    {
                        OnComplete(loadComplete, success);
                    }

                })
            ;
        }

        /// <summary>
        /// Fetches open-gradable activities for the current subscription rather than for a
        /// notification. ClassLessonProxy's delayed load waits on this callback before opening a
        /// locked open-gradable activity set in review mode.
        /// </summary>
        public void LoadOpenGradableAnswers(string activityId, string activitySetId, Action<bool, bool> OnComplete)
        {
            bool loadComplete = false;
            bool success = false;

            AceProxy.instance.RetrieveOpenGradableActivities(SubscriptionProxy.instance.CurrentSubscription.ExternalId, SubscriptionProxy.instance.CurrentSubscription.IsHybrid, (desiredAction, response, data) =>
            {
                loadComplete = true;

                if (desiredAction != BackendProxy.FrontEndAction.Continue || data == null)
                {
                    OnComplete(loadComplete, success);
                    return;
                }

                // currentNotification is replaced before parsing, so any earlier notification and
                // its answers are dropped even when this load then fails.
                instance.currentNotification = new NotificationVO();

                TeacherScoreVO teacherScoreVO = new TeacherScoreVO(data, activityId, activitySetId);

                if (teacherScoreVO == null || teacherScoreVO.Answers == null)
                {
                    OnComplete(loadComplete, success);
                    return;
                }

                success = true;
                instance.currentNotification.teacherScoreVO = teacherScoreVO;
                OnComplete(loadComplete, success);

            });
        }
    }

    public class NotificationVO
    {
        public int accountID;
        public int unitId;
        public string unitName;
        public string lessonRefId;
        public int lessonId;
        public string lessonName;
        public string activitySetId;
        public string contentUnitId;
        public int activityId;
        public string activityName;
        public string solrarelAccountID;
        public string fullName;
        public int productId;
        public int isGradable;
        public bool isFinalScore;
        public int isGraded;
        public string createdDate;
        public int attemptNo;
        public int userAssessmentId;
        public int sectionId;
        public string sectionName;
        public int userScore;
        public string maxScore;
        public bool isViewed;

        public TeacherScoreVO teacherScoreVO;

        /// <summary>
        /// Only the value 2 counts as graded.
        /// </summary>
        public bool IsGraded() { return isGraded == 2; }
        /// <summary>
        /// A locked state stores 1 and an unlocked one stores 2, so SetIsGraded(true) makes
        /// IsGraded return false.
        /// </summary>
        public void SetIsGraded(bool isLocked)
        {
            if(isLocked)
                isGraded = 1;
            else
                isGraded = 2;
        }
    }
}
