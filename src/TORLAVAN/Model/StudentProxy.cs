/*
 * Keeps the active student's avatar recipe, guide, world position and craft points in step between
 * local storage, this client and the backend. PreLoad subscribes to active-user changes and
 * registers a pre-send hook with the backend cache. Load runs LoadPlayerData, which loads progress
 * first, then fetches server player data, keeps whichever avatar carries the later date, and
 * dispatches loaded or failed. SaveAvatar and SaveWorldPosition update CurrentStudent, then
 * SavePlayerData sends it with the student's subscription. Before a queued save request runs, the
 * hook re-reads server data and can block the send.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.RCF;
using TORLAVAN.Student;
using TORLAVAN.Student.View.Components;
using TORLAVAN.UMA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TORLAVAN.Model
{
    /// <summary>
    /// The only stuff that belongs in here are methods that DEAL with data (in the context of a student).
    /// </summary>
    public class StudentProxy : AbstractLoadableProxy
    {
        /// <summary>
        /// Shared by both change events; listeners get no arguments and must read the new state
        /// from this proxy.
        /// </summary>
        public delegate void StudentProxyEvent();

        /// <summary>
        /// Raised by SaveAvatar only when the guide passed in differs from the stored one.
        /// </summary>
        public event StudentProxyEvent EventGuideChanged;
        /// <summary>
        /// Raised by SaveAvatar only when the serialized recipe text differs from the stored avatar
        /// string.
        /// </summary>
        public event StudentProxyEvent EventAvatarChanged;

        /// <summary>
        /// Singleton access through the proxy factory; members below route through it as well.
        /// </summary>
        public static StudentProxy instance { get { return GetOrCreateProxy<StudentProxy>(); } }

        /// <summary>
        /// Falls back to Jet when no student is active, so callers always get a guide value.
        /// </summary>
        public CharacterGuide guide { get { return CurrentStudent != null ? CurrentStudent.guide : CharacterGuide.Jet; } }
        /// <summary>
        /// Deserialized from CurrentStudent.avatar on user change and after loading, or set
        /// directly by SaveAvatar; null when parsing fails or no user is active.
        /// </summary>
        public UMACharacterRecipe AvatarRecipe { get; private set; }
        /// <summary>
        /// Null whenever the active user is missing or is not a StudentVO, which is why most entry
        /// points check it.
        /// </summary>
        public StudentVO CurrentStudent { get { return UserProxy.instance.ActiveUser as StudentVO; } }
        public bool IsClassroomMode { get; private set; }

        /// <summary>
        /// Time.time, in seconds, of the last one-minute tick inside an active session.
        /// </summary>
        protected float _lastSubmitTime;
        /// <summary>
        /// Time.time of the last frame in which the left mouse button was held.
        /// </summary>
        protected float _lastInteractionTime;
        /// <summary>
        /// Zeroed on each student change.
        /// </summary>
        protected float _playtime;


        #region Client-facing methods

        /// <summary>
        /// Must run after BackendProxy exists; calling OnChangedActiveUser directly applies the
        /// user already active, not only later changes.
        /// </summary>
        public void PreLoad()
        {
            UserProxy.instance.ChangedActiveUser.AddListener(OnChangedActiveUser);

            Debug.Log("[StudentProxy] Loaded");

            OnChangedActiveUser();

            //Note: Besure this happens after the creation of BackendProxy instance, which holds the static object.
            BackendProxy.instance.ImminentBackendCacheCallback += CheckLocalAvatarDataBeforeSending;
        }

        /// <summary>
        /// Delegates to LoadPlayerData on the singleton, which ends in DispatchLoaded or
        /// DispatchFailedToLoad.
        /// </summary>
        public override void Load()
        {
            instance.LoadPlayerData();
        }

        protected override void Update()
        {
            base.Update();

            // Tracking only runs once loading has finished and a student is active.
            if (CurrentStudent != null && IsDone)
            {
                //premise: a session consists of midi interactions with gaps of less than 5 mins

                //only track within 5 minutes of last interaction
                if ((Time.time - _lastInteractionTime) < (float)TimeSpan.FromMinutes(5).TotalSeconds)
                {
                    // Example: last interaction at 100 s and now 350 s gives 250 < 300, so the
                    // session is live; with the last submit at 280, 70 >= 60, so the submit time
                    // moves to 350.
                    if ((Time.time - _lastSubmitTime) >= (float)TimeSpan.FromMinutes(1).TotalSeconds)
                    {
                        _lastSubmitTime = Time.time;
                    }
                }
                else
                {
                    // Outside the 5-minute window the submit time follows the clock, so after a
                    // pause the one-minute count restarts from when activity resumes.
                    _lastSubmitTime = Time.time;
                }

                // The click is recorded after the checks above, so it affects the window from the
                // next frame on.
                if (Input.GetMouseButton(0))
                {
                    _lastInteractionTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Reverses PreLoad's registrations and clears the in-memory avatar string; CurrentStudent
        /// is dereferenced, so a student must be active.
        /// </summary>
        public void Unload()
        {
            UserProxy.instance.ChangedActiveUser.RemoveListener(OnChangedActiveUser);
            CurrentStudent.avatar = null;
            BackendProxy.instance.ImminentBackendCacheCallback -= CheckLocalAvatarDataBeforeSending;
        }

        /// <summary>
        /// Does nothing when the new user is not a student, leaving the previous class and recipe
        /// in place.
        /// </summary>
        public virtual void OnChangedActiveUser()
        {
            if (UserProxy.instance.IsStudent)
            {
                Debug.Log("Current class ID: " + instance.CurrentStudent.classId);

                ClassProxy.instance.SetCurrentClass(ClassProxy.instance.GetClassForID(instance.CurrentStudent.classId));

                // Resetting both timestamps starts a fresh session for the new student.
                _lastSubmitTime = Time.time;
                _lastInteractionTime = Time.time;
                _playtime = 0f;

                if (UserProxy.instance.ActiveUser != null)
                {
                    // A malformed stored recipe only logs a warning and leaves AvatarRecipe null,
                    // so the user switch still completes.
                    try
                    {
                        LoadCurrentStudentAvatar();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarningFormat("[Level1StudentProxy] Failed to parse UMARecipe, {0}", ex.Message);
                        AvatarRecipe = null;
                    }
                }
                else
                {
                    AvatarRecipe = null;
                }
            }
        }

        /// <summary>
        /// No-op without a student; otherwise the save is sent without the overlay.
        /// </summary>
        public void SaveWorldPosition(string unitId, Vector3 position)
        {
            if (CurrentStudent == null) return;

            CurrentStudent.unitID = unitId;
            CurrentStudent.worldPosition = position;

            SavePlayerData(false);
        }

        /// <summary>
        /// Order matters: the change flags are computed before the fields are overwritten, the
        /// local copy is stored before listeners run, and the server save comes last.
        /// </summary>
        public void SaveAvatar(UMACharacterRecipe characterRecipe, CharacterGuide guide, bool generateAvatarIcon)
        {
            // Falls back to the student's own subscription when no subscription is current.
            var currentSubscription = SubscriptionProxy.instance.CurrentSubscription;
            if (currentSubscription == null)
                currentSubscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();

            AvatarRecipe = characterRecipe;

            string avatarDataSerialized = UMAProxy.instance.Serialize(characterRecipe);
            bool guideChanged = CurrentStudent.guide != guide;
            bool avatarChanged = avatarDataSerialized != CurrentStudent.avatar;

            CurrentStudent.guide = guide;

            CurrentStudent.avatar = avatarDataSerialized;
            AvatarStorageHelper.StorePlayerDataLocally(CurrentStudent, currentSubscription);

            if (guideChanged && EventGuideChanged != null)
                EventGuideChanged();

            if (avatarChanged && EventAvatarChanged != null)
                EventAvatarChanged();

            // The snapshot's callback refreshes the student's profile image.
            if (generateAvatarIcon)
            {
                AvatarSnapshotCreator.CaptureSnapshot(true, this, instance.CurrentStudent.LoadProfileImage);
            }

            //Save to server
            SavePlayerData(false);
        }

        /// <summary>
        /// Test students never reach the backend, and without any subscription the save stops with
        /// an error log. The outcome is reported to HandleSaveUser.
        /// </summary>
        public void SavePlayerData(bool showOverlay = true)
        {
            //Important for when in editor and user logins becomes asynchronous
            //also since user profile changes live they are never to be saved until they are exposed as editable
            if (CurrentStudent != null && CurrentStudent.IsTestStudent)
            {
                return;
            }

            var currentSubscription = SubscriptionProxy.instance.CurrentSubscription;
            if (currentSubscription == null)
            {
                currentSubscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();
                if (currentSubscription == null)
                {
                    Debug.LogError("Failed to save player data, user has no subscription");
                    return;
                }
            }

            // Resolves activity set, then lesson, then unit; each step is null when the one before
            // is, and a null step is sent as an empty string.
            var currentActivitySet = TORLAVAN.RCF.StudentProgressProxy.instance.GetActivityProgression();
            var currentActivityLesson = currentActivitySet == null ? null : CourseProxy.instance.FindLessonForActivity(currentActivitySet);
            var currentActivityLessonUnit = currentActivityLesson == null ? null : CourseProxy.instance.FindUnitForLesson(currentActivityLesson);

            string avatarData = CurrentStudent.avatar;
            string worldPosition = CurrentStudent.SerialisedPosition();
            string activitySetId = currentActivitySet == null ? "" : currentActivitySet.ActivitySetID;
            string activityLessonId = currentActivityLesson == null ? "" : currentActivityLesson.lessonID;
            string currentUnitId = currentActivityLessonUnit == null ? "" : currentActivityLessonUnit.unitID;
            var currencyValue = ItemProxy.instance.CraftPoints;
            // The guide travels as its integer value in text form, which GetPlayerData turns back
            // with int.Parse.
            AceProxy.instance.SavePlayerData(
                avatarData,
                worldPosition,
                currentUnitId,
                activityLessonId,
                activitySetId,
                ((int)CurrentStudent.guide).ToString(),
                currencyValue,
                currentSubscription.ExternalId,
                currentSubscription.IsHybrid,
                HandleSaveUser);
        }

        /// <summary>
        /// Test students are reported loaded without contacting the server. Otherwise progress
        /// loads first and its callback continues to GetPlayerData.
        /// </summary>
        public void LoadPlayerData()
        {
            //Important for when in editor and user logins becomes asynchronous
            //also since user profile changes live they are never to be saved until they are exposed as editable
            if (CurrentStudent != null && CurrentStudent.IsTestStudent)
            {
                DispatchLoaded();
                return;
            }

            var subscription = SubscriptionProxy.instance.CurrentSubscription;
            if (subscription == null)
            {
                subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();
                if (subscription == null)
                {
                    DispatchFailedToLoad("Failed to load player data, user has no subscription", false);
                    return;
                }
            }

            //Must be SYNCHRONOUS, do not remove the do callback being passed
            TORLAVAN.RCF.StudentProgressProxy.instance.LoadProgress(success =>
           {
               // A failed progress load dispatches the failure, and the callback then still goes
               // on to GetPlayerData.
               if (!success)
               {
                   DispatchFailedToLoad("Failed to get the student's progress " + subscription.ExternalId, false);
               }

               GetPlayerData(subscription);
           });
        }

        /// <summary>
        /// The true loading of user data
        /// </summary>
        /// <param name="subscription"></param>
        private void GetPlayerData(SubscriptionVO subscription)
        {
            AceProxy.instance.GetPlayerData(subscription.ExternalId, subscription.IsHybrid, (frontEndAction, response, data) =>            
            {
                // A non-null response with Continue is the only path that merges data and
                // dispatches loaded; anything else dispatches failure.
                if (response != null && frontEndAction == BackendProxy.FrontEndAction.Continue)
                {
                    //User data (avatar) is considered more valuable than progress data, so failures to load server data
                    //only log a warning
                    AvatarStorageHelper.LoadPlayerDataLocally(CurrentStudent, subscription);

                    // An empty body or the JSON null literal skips all server merging but still
                    // loads the local avatar and dispatches loaded.
                    if (!string.IsNullOrEmpty(response.data) && response.data != "null")
                    {
                        // A substring check on the raw text guards the indexer, so data["avatar"]
                        // is only read when the body mentions it.
                        if (response.data.Contains("avatar"))
                        {
                            // Presence is checked on the avatar key, whose array must hold a value, but
                            // Solrarel platform users have their value read from avatarArray.
                            if (data["avatar"].HasValues)
                            {
                                // After whitespace is removed, the array text loses its first two
                                // and last two characters; for example the 7-character ["abc"]
                                // becomes Substring(2, 3), which is abc.
                                var serverData = Regex.Replace(data[EndpointProxy.IsSolrarelPlatformUser ? "avatarArray" : "avatar"].ToString(), @"\s+", string.Empty);
                                serverData = serverData.Substring(2, serverData.Length - 4);

                                DateTime localDate;
                                UMAProxy.instance.Deserialize(CurrentStudent.avatar, out localDate);

                                DateTime serverDate;
                                UMAProxy.instance.Deserialize(serverData, out serverDate);

                                // Only a strictly later server date replaces the local avatar and
                                // guide and rewrites local storage; on equal dates local data
                                // stays.
                                if (serverDate > localDate)
                                {
                                    Debug.Log("ServerDateTime is newer then local datetime.");
                                    CurrentStudent.avatar = serverData;
                                    CurrentStudent.guide = (CharacterGuide)int.Parse(data["guide"].ToString());
                                    AvatarStorageHelper.StorePlayerDataLocally(CurrentStudent, subscription);
                                }
                            }
                        }

                        // Position and currency are read for any non-empty body, whether or not it
                        // held an avatar.
                        CurrentStudent.DeSerialisePosition(data["worldPosition"].ToString());
                        ItemProxy.instance.CraftPointsFromServer(int.Parse(data["currency"].ToString()));
                    }

                    // Runs after both merged and local-only data, so AvatarRecipe reflects
                    // whichever avatar won.
                    LoadCurrentStudentAvatar();
                    DispatchLoaded();
                }
                else
                {
                    Debug.LogWarning("Could not get player data.");
                    DispatchFailedToLoad("Failed to get player data", false);
                }
            }, false);
        }


        #endregion


        #region A really not professional way of checking if the data is relevant

        /// <summary>
        /// Takes the text after the last occurrence of "avatar", skips 10 characters, which is the
        /// length of avatar":[", and ends before the last "],"worldPosition. Returns an empty
        /// string when "avatar" is absent.
        /// </summary>
        private string GetAvatarDataFromPlayerData(string data)
        {
            int posOfAvatarKey = data.LastIndexOf("avatar");
            if (posOfAvatarKey >= 0)
            {
                var begin = data.Substring(posOfAvatarKey);
                // Example: for avatar":["xyz"],"worldPosition, begin.LastIndexOf gives 13, so
                // Substring(10, 3) returns xyz.
                return begin.Substring(10, begin.LastIndexOf("\"],\"worldPosition") - 10);
            }
            return "";
        }

        /// <summary>
        /// Only Cancel is logged; other outcomes pass silently.
        /// </summary>
        private void HandleSaveUser(BackendProxy.FrontEndAction success, BackendResponse response, JObject data)
        {
            if (success == BackendProxy.FrontEndAction.Cancel)
                Debug.LogWarning("Could not save the player data");
        }

        /// <summary>
        /// A snapshot is only taken for a real student with a recipe that deserialized, not for a
        /// teacher viewing as a student.
        /// </summary>
        private void LoadCurrentStudentAvatar()
        {
            AvatarRecipe = UMAProxy.instance.Deserialize(CurrentStudent.avatar);
            if (!UserProxy.instance.IsTeacherAsStudent && AvatarRecipe != null)
            {
                AvatarSnapshotCreator.CaptureSnapshot(true, this, instance.CurrentStudent.LoadProfileImage);
            }
        }

        /// <summary>
        /// Coroutine run by the backend cache before it sends a stored request; setting
        /// allowedToExecute to false blocks that request.
        /// </summary>
        private IEnumerator CheckLocalAvatarDataBeforeSending(BackendRequestStorageWrapper requestThatWillBeExecuted, Result<bool> allowedToExecute)
        {
            // Defaults to allowed, so other requests and save requests whose check finds nothing
            // newer still go ahead.
            allowedToExecute.Value = true;

            if (requestThatWillBeExecuted.CallbackData.RequestBasePath.Contains("saveplayerdata"))
            {
                var subscription = SubscriptionProxy.instance.CurrentSubscription;
                if (subscription == null)
                    subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();

                //This is a busy wait on the returned data
                yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
                {
                    // The nested fetch must call tracker.Finish on every path or the wait does not
                    // end; a null response reports InternalServerError.
                    AceProxy.instance.GetPlayerData(subscription.ExternalId, subscription.IsHybrid, (frontEndAction, response, data) =>
                    {
                        //First check if the data has an avatar attribute that holds a value
                        if (response != null && frontEndAction == BackendProxy.FrontEndAction.Continue && response.data.Contains("avatar") && data["avatar"].HasValues)
                        {
                            // Refreshes CurrentStudent from local storage before its avatar date
                            // is read.
                            AvatarStorageHelper.LoadPlayerDataLocally(CurrentStudent, subscription);
                            // Uses the text-slicing helper on the raw body, not the JSON path used
                            // in GetPlayerData.
                            var serverData = GetAvatarDataFromPlayerData(response.data);

                            DateTime localDate;
                            UMAProxy.instance.Deserialize(CurrentStudent.avatar, out localDate);

                            DateTime serverDate;
                            UMAProxy.instance.Deserialize(serverData, out serverDate);

                            // A strictly newer server avatar blocks the pending save, so the older
                            // local avatar does not overwrite it.
                            if (serverDate > localDate)
                            {
                                allowedToExecute.Value = false;
                            }
                        }
                        tracker.Finish(response?.RawStatusCode ?? System.Net.HttpStatusCode.InternalServerError);
                    }, true);
                });
            }
            else
            {
                // Other requests yield once and stay allowed.
                yield return null;
            }
        }

        #endregion
    }
}
