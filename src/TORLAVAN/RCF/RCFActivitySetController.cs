/*
 * Drives one activity set inside the RCF player. Setup builds an RCFData, an activity module and a
 * HUD. It then either reuses an already loaded player of the same version or starts RoutineSetup,
 * which waits for RCFProxy, wires the loader events and calls Init. The loader reports back
 * through the Handle* callbacks, and HandleRCFMessage routes named messages to the module, to the
 * points bookkeeping in Data and, on submitAnswers, to EndActivity, which raises EventComplete
 * half a second later. Data, CurrentModule and the HUD are shared state that RecreateData rebuilds
 * together and Clear tears down, so Clear runs before a new RCFData replaces the old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using Newtonsoft.Json.Linq;
using Opencoding.Console;
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student;
using TORLAVAN.Student.View;
using TORLAVAN.Student.View.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;


namespace TORLAVAN.RCF
{
    public class RCFActivitySetController : AbstractActivity
    {
        /// <summary>
        /// Player version of the last full setup, empty until the first one. Setup compares it with
        /// the new activity's rcfVersion to choose between reusing the loaded player and doing a
        /// full reload.
        /// </summary>
        private string lastVersion = string.Empty;
        public RCFData Data { get; private set; }
        public ActivityModule CurrentModule { get; private set; }

        public ViewMode viewMode = ViewMode.Standard;

        /// <summary>
        /// Height reserved at the bottom for the HUD. It is 0 while no data or HUD exists yet, for
        /// example before RecreateData has run.
        /// </summary>
        public float InteractionHeight
        {
            get
            {
                if (Data != null && Data.CurrentHud != null)
                    return Data.CurrentHud.InteractionAreaHeightBottom;
                return 0;
            }
        }

        [Header("Components")] [SerializeField] [FormerlySerializedAs("ixvalinLoader")]
        private RCFLoader rcfLoader;

        [SerializeField] private Camera activityCamera;
        
        [Header("UI")]
        [SerializeField] private GameObject prefabHudStudent;
        [SerializeField] private GameObject prefabHudTeacher;
        [SerializeField] private GameObject prefabHUDStudentReview;

        [Header("Audio")]
        [SerializeField] private AudioClip questionCorrect;
        [SerializeField] private AudioClip questionWrong;

        /// <summary>
        /// Last result built from a submitAnswers or setAnswers message.
        /// </summary>
        public ActivityResultVO result;
        /// <summary>
        /// Receives the setAnswers result; that path shows points without ending the activity or
        /// raising EventComplete.
        /// </summary>
        public Action<ActivityResultVO> onSeePoints;
        
        /// <summary>
        /// Pooled source that PlayAudio acquires lazily and OnDestroy returns to AudioProxy.
        /// </summary>
        private AudioSource audioSource;
        private bool wasConsoleVisible;
        public bool useTeacherUI = false;

        /// <summary>
        /// HUD last wired by InitializeHUD; HandleLibraryLoaded reads its bottom interaction height
        /// from here.
        /// </summary>
        private ActivityHUDStudent currentHud;
        
        /// <summary>
        /// Clear runs first in both branches, so the previous HUD is destroyed, the old data
        /// disposed and any running RoutineSetup stopped before new data exists. For example, a
        /// second Setup with the same rcfVersion as the first takes the fast path and calls
        /// LoadActivity on the loaded player, while a different version unloads the player and
        /// repeats base.Setup and RoutineSetup.
        /// </summary>
        public override void Setup(ActivitySetVO activity, bool useTeacherUI, ViewMode viewMode = ViewMode.Standard)
        {
            var newVersion = activity.Activities[0].rcfVersion;
            this.useTeacherUI = useTeacherUI;
            this.viewMode = viewMode;
            Clear();
            if(Data != null && lastVersion == newVersion)
            {
                Data = new RCFData(activity, rcfLoader);
                RecreateData(Data);
                Data.CurrentHud.UpdateContentHeight();
                rcfLoader.LoadActivity(Data.ActivitySet,viewMode);
            }
            else
            {
                // On the first call lastVersion is empty, so nothing is unloaded.
                if (!string.IsNullOrEmpty(lastVersion) && lastVersion != newVersion)
                {
                    rcfLoader.UnloadActivity();
                }
                base.Setup(activity, useTeacherUI, viewMode);
                Data = new RCFData(activity, rcfLoader);
                lastVersion = newVersion;
                // The remaining setup waits on RCFProxy and on the HUD, so it runs as a coroutine;
                // the Clear in a later Setup stops it.
                StartCoroutine(RoutineSetup(Data,newVersion));
            }
        }
        
        public void UpdateHeight(int bottomMargin, int topMargin = 0, int marginLeft = 0, int marginRight = 0)
        {
            rcfLoader.UpdateHudHeight(bottomMargin, topMargin, marginLeft, marginRight);
        }
        
        /// <summary>
        /// Both events start with empty handlers, so they can be raised without a null check.
        /// </summary>
        public event AbstractActivity.ActivityCompleteEvent EventComplete = (a, b) => { };
        public event Action<ActivitySetVO> EventStarted = (a) => { };

        /// <summary>
        /// Restarts the activity fully
        /// </summary>
        public void Restart()
        {
            // Stops any pending FinishActivity or RoutineSetup so it cannot act on the data that
            // is about to be disposed.
            StopAllCoroutines();
            CurrentModule.Reset();
            // ActivitySet and Loader are read before Clear disposes Data, and then reused for the
            // fresh RCFData.
            var activity = Data.ActivitySet;
            var rcfLoader = Data.Loader;

            Clear();
            
            Data = new RCFData(activity,rcfLoader);
            RecreateData(Data);
        
            // Unpause and EnableActivity undo the PauseActivity and DisableActivity calls that
            // EndActivity made when the set finished.
            Unpause();
        
            rcfLoader.ResetAnswers();
            rcfLoader.EnableActivity();
            RequestPoints();
            // The timer counts against the limit only when TimeLimit is positive.
            Data.StartTimer(Data.TimeLimit > 0);
            CurrentModule.Restart();
        }

        /// <summary>
        /// Unloads the Result Controller, to be called just before the RCFActivitySetController's GameObject is destroyed
        /// </summary>
        /// <returns></returns>
        public override IEnumerator UnloadActivity() {
          rcfLoader.UnloadActivity();  
          // Yield twice to ensure the activity has been unloaded in RCF before destroying the controller
          yield return null;
          yield return null;
        }
        
        /// <summary>
        /// Creates the activity module and HUD for the given data.
        /// </summary>
        /// <param name="data"></param>
        private void RecreateData(RCFData data)
        {
            // Order matters here. InitializeHUD needs the module to subscribe its button handlers,
            // and CreateRelevantHUD attaches the HUD to Data through SetHUD before
            // Data.CurrentHud.Setup runs.
            CurrentModule = ModuleFactory.CreateActivityModule(data,this);
            var hud = CreateRelevantHUD(data);
            InitializeHUD(hud, CurrentModule);
            CurrentModule.Configure(UserProxy.instance.IsStudent, UserProxy.instance.IsStudentBook);
            
            Data.CurrentHud.Setup(this,Data);
        }

        /// <summary>
        /// Handles all aspects of 'starting' the activity
        /// Ensures that only valid activities launch the RCF Player
        /// </summary>
        private IEnumerator RoutineSetup(RCFData data, string version)
        {
            // Starts the proxy load only if it is not done yet, then waits one frame at a time
            // until it reports done.
            if(!RCFProxy.instance.IsDone)
            {
                RCFProxy.instance.Load();
                while(!RCFProxy.instance.IsDone)
                {
                    yield return null;
                }
            }

            RecreateData(data);
        
            // Handlers are attached only while the loader is uninitialised. The loader is a field
            // that persists across Setup calls, so subscribing on every Setup would stack
            // duplicate delegates and each callback would run several times.
            if (!rcfLoader.IsInitialised)
            {
                Debug.Log("SUBSCRIBE CALLBACKS!");
                rcfLoader.EventLibraryLoaded += HandleLibraryLoaded;
                rcfLoader.EventInitialised += HandleInitialised;
                rcfLoader.EventActivityLoaded += HandleRCFActivityLoaded;
                rcfLoader.EventMessage += HandleRCFMessage;
                rcfLoader.EventResourceError += HandleRCFResourceError;
            }
            
            // Init takes the HUD's interaction heights, so it waits until the HUD reports
            // IsFirstTimeSetup.
            yield return new WaitUntil(() => data.CurrentHud.IsFirstTimeSetup);

            // An exception from Init is logged and swallowed, and the coroutine still goes on to
            // update the content height.
            try
            {
                int interactionAreaHeightBottom = data.CurrentHud.InteractionAreaHeightBottom;
                int interactionAreaHeightTop = data.CurrentHud.InteractionAreaHeightTop;
                rcfLoader.Init(interactionAreaHeightBottom, interactionAreaHeightTop, RCFConstants.ContentPath,
                    RCFConstants.CacheDataPath, RCFConstants.CurrentRCFManifest, "", version, "RCFPlayer/RCFUnityPlayer.html");
                Debug.Log("INITLIALIZED LOADER");
            }
            catch (Exception e)
            {
                Debug.LogError("Exception: " + e);
            }
            
            // Waits one frame before the HUD recomputes its content height.
            yield return null;
            
            data.CurrentHud.UpdateContentHeight();
        }

        /// <summary>
        /// Instantiates the HUD
        /// </summary>
        /// <param name="data"></param>
        private ActivityHUDStudent CreateRelevantHUD(RCFData data)
        {
            // Students without the teacher UI get the student HUD in Standard view and the review
            // HUD in any other view; everyone else gets the teacher HUD. Each prefab must carry an
            // ActivityHUDStudent component.
            var hud = Instantiate(UserProxy.instance.IsStudent && !useTeacherUI ?
                    viewMode == ViewMode.Standard ? prefabHudStudent : prefabHUDStudentReview
                    : prefabHudTeacher)
                .GetComponent<ActivityHUDStudent>();
            data.SetHUD(hud);
            return hud;
        }

        /// <summary>
        /// Hooks the HUD up to support all of its functionality.
        /// If the activity module uses an action, it should be handled here.
        /// Action buttons include NEXT, TRY AGAIN, CHECK ANSWERS and DONE.
        /// </summary>
        /// <param name="hud"></param>
        /// <param name="module"></param>
        private void InitializeHUD(ActivityHUDStudent hud, ActivityModule module)
        {
            // The top bar and the Pause button are shown only to students.
            hud.ShowTopBar(UserProxy.instance.IsStudent);
            hud.SubscribeListener(RCFUIType.Pause, OnPause);
            hud.SetActive(RCFUIType.Pause, UserProxy.instance.IsStudent);

            // Action buttons are wired to the module here but all start hidden.
            hud.SubscribeListener(RCFUIType.Next, module.HandleNextPressed);
            hud.SetActive(RCFUIType.Next, false);

            hud.SubscribeListener(RCFUIType.TryAgain, module.HandleTryAgainPressed);
            hud.SetActive(RCFUIType.TryAgain, false);

            hud.SubscribeListener(RCFUIType.Done, module.HandleDonePressed);
            hud.SetActive(RCFUIType.Done, false);

            hud.SubscribeListener(RCFUIType.CheckAnswers, module.HandleCheckAnswersPressed);
            hud.SetActive(RCFUIType.CheckAnswers, false);

            hud.SubscribeListener(RCFUIType.All, module.HandleShowAllAnwsersPressed);
            hud.SetActive(RCFUIType.All, false);

            hud.SubscribeListener(RCFUIType.OneByOne, module.HandleOneByOnePressed);
            hud.SetActive(RCFUIType.OneByOne, false);
            
            hud.SubscribeListener(RCFUIType.Replay, HandleResetPressed);
            hud.SetActive(RCFUIType.Replay, false);
            
            // Back is offered only when some items have already been started.
            hud.SetActive(RCFUIType.Back, Data.StartedItemCount > 0);
            
            if (hud.ShowAnswersText != null)
                hud.ShowAnswersText.gameObject.SetActive(false);

            currentHud = hud;
        }

        private void HandleResetPressed()
        {
            Restart();
        }

        /// <summary>
        /// Destroys the HUD object, disposes the data and stops coroutines, and does nothing when
        /// no data exists yet. Data keeps its reference, so callers assign a new RCFData right
        /// after.
        /// </summary>
        private void Clear()
        {
            if (Data != null) {
              if (Data.CurrentHud != null)
              {
                  Destroy(Data.CurrentHud.gameObject);
              }

              Data.Dispose();
              StopAllCoroutines();
            }
        }
        
        /// <summary>
        /// Loads the activity set into the player in the current view mode and makes the webview
        /// interactable above the HUD's bottom height.
        /// </summary>
        private void HandleLibraryLoaded(RCFLoader sender)
        {
            Data.Loader.LoadActivity(Data.ActivitySet, viewMode);

            WebviewManager.MakeBothInteractable(currentHud.InteractionAreaHeightBottom, 0);
        }
        
        /// <summary>
        /// Points the loader at the activity camera, then loads the player page with the first
        /// activity's minimum width and a platform string of desktop or mobile, and records a
        /// screen view.
        /// </summary>
        private void HandleInitialised()
        {
            Debug.Log("INITLIALIZED CALLED");
            rcfLoader.SetCamera(activityCamera);
            var platformStr = RCFConstants.Platform == PlatformType.Desktop ? "desktop" : "mobile";
            rcfLoader.LoadURL(Data.ActivitySet.Activities[0].minWidth, platformStr);
            AnalyticsTrackerProxy.instance.RegisterScreenView("Play Activity", null);
        }

        /// <summary>
        /// Returns the pooled audio source and detaches the loader handlers so the loader no longer
        /// calls into this controller, then disposes the data through Clear.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (AudioProxy.instance != null && audioSource != null)
            {
                AudioProxy.instance.ReleaseAudioSource(audioSource, true);
            }

            if (Data != null )
            {
                Data.Loader.ToggleInteractable(false);
                Data.Loader.EventInitialised -= HandleInitialised;
                Data.Loader.EventActivityLoaded -= HandleRCFActivityLoaded;
                Data.Loader.EventMessage -= HandleRCFMessage;
                Data.Loader.EventResourceError -= HandleRCFResourceError;
            }
            Clear();
        }

        protected void Update()
        {
            // No per-frame work happens until Setup has created data.
            if (Data == null)
                return;
            
            // The L key asks the player again whether the next-answer button is available.
            if (rcfLoader != null && Input.GetKeyDown(KeyCode.L))
            {
                rcfLoader.GetNextAnswerButtonIsAvailable();
            }

            UpdateKeyboardInput();
            UpdateData();
            UpdateDebugConsole();
        }
        private void UpdateDebugConsole()
        {
            if(DebugConsole.IsVisible && !wasConsoleVisible)
            {
                wasConsoleVisible = true;
                return;
            }
            if(!DebugConsole.IsVisible && wasConsoleVisible)
            {
                wasConsoleVisible = false;
            }
        }

        /// <summary>
        /// Handles the time-out only once. OutOfTime is set before results are requested, so later
        /// frames skip the block. For example, with TimeLimit 60 and timeRemaining reaching 0, it
        /// closes an open pause overlay, marks the time as out and asks the loader for results.
        /// </summary>
        private void UpdateData()
        {
            if(!Data.IsComplete && !Data.OutOfTime)
            {
                if (Data.TimeLimit > 0 && Data.timeRemaining <= 0)
                {
                    if (ViewControllerProxy.instance.GetViewController().IsOverlayOpen<OverlayPause>())
                    {
                        ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayPause>();
                    }
    
                    Data.SetOutOfTime();
                    rcfLoader.GetResults();
                }
            }
        }

        /// <summary>
        /// Only when the module opts in, Enter triggers at most one action per press, in the order
        /// Done, Next, CheckAnswers. The chosen button is made non-interactable first, so a
        /// repeated Enter cannot trigger it twice.
        /// </summary>
        private void UpdateKeyboardInput()
        {
            // enter key
            
            if(CurrentModule.SubmitAnswerOnEnterKey && Input.GetKeyDown(KeyCode.Return))
            {
                if(Data.CurrentHud.IsButtonActiveAndInteractable(RCFUIType.Done))
                {
                    Data.CurrentHud.SetInteractable(RCFUIType.Done,false);
                    CurrentModule.HandleDonePressed();
                    return;
                }
                if(Data.CurrentHud.IsButtonActiveAndInteractable(RCFUIType.Next))
                {
                    Data.CurrentHud.SetInteractable(RCFUIType.Next,false);
                    CurrentModule.HandleNextPressed();
                    return;
                }
                if(Data.CurrentHud.IsButtonActiveAndInteractable(RCFUIType.CheckAnswers))
                {
                    Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers,false);
                    CurrentModule.HandleCheckAnswersPressed();
                    return;
                }
            }
        }

        /// <summary>
        /// The ending runs only once: once IsComplete is set, a later call neither pauses the
        /// player again nor raises EventComplete again.
        /// </summary>
        private void EndActivity(ActivityResultVO result)
        {
            if(!Data.IsComplete)
            {
                rcfLoader.DisableActivity();
                rcfLoader.PauseActivity();
                Data.Complete();
                CurrentModule.Complete();
                StartCoroutine(FinishActivity(result));
            }
            else
            {
                Debug.LogError("Not complete!");
            }
        }

        /// <summary>
        /// Raises EventComplete half a second after the player was stopped; WaitForSeconds counts
        /// scaled time.
        /// </summary>
        private IEnumerator FinishActivity(ActivityResultVO result)
        {
            yield return new WaitForSeconds(0.5f);
            Data.Complete();
            EventComplete(this, result);
        }

        /// <summary>
        /// Pauses both the data timer and the player, then opens the pause overlay for this set.
        /// </summary>
        protected void OnPause()
        {
            Debug.Log("Pausing RCF");
            Data.Pause();
            rcfLoader.PauseActivity();
            
            InteractibilitySetting(false);

            ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayPause>(Data.ActivitySet, false);
        }

        /// <summary>
        /// Counterpart of OnPause that resumes the timer and the player; it does not close the
        /// overlay.
        /// </summary>
        public void Unpause()
        {
            Debug.Log("Unpausing RCF");
            Data.Unpause();
            rcfLoader.ResumeActivity();
            
            InteractibilitySetting(true);
        }

        /// <summary>
        /// Turns auto-rotation back on
        /// </summary>
        /// <param name="isBothInteractable"></param>
        public void InteractibilitySetting(bool isBothInteractable)
        {
            WebviewManager.SetAutoRotation(true);
        }

        /// <summary>
        /// Item-based sets ask for available points once per item the module returns, and other
        /// sets ask once for the whole set.
        /// </summary>
        private void RequestPoints()
        {
            if (Data.Activity.gradableType == ActivityVO.GradableType.ItemBased)
            {
                var items = CurrentModule.GetRelevantItems();

                for (int i = 0; i < items.Count; i++)
                    rcfLoader.GetPointsAvailable(items[i]);
            }
            else
            {
                rcfLoader.GetPointsAvailable();
            }
        }

        /// <summary>
        /// Setup completes here. It requests points and next-answer availability and sets the story
        /// type. DispatchSetup(true) then reports success, and the timer starts only after
        /// EventStarted.
        /// </summary>
        private void HandleRCFActivityLoaded(RCFLoader sender)
        {
            Debug.LogWarning($"<color=yellow>Activity loaded: ActivityMode: {Data.ActivitySet.Mode.ToString()} || Gradable Type: {Data.Activity.gradableType.ToString()}</color>");
            RequestPoints();
            rcfLoader.GetNextAnswerButtonIsAvailable();
            rcfLoader.SetStoryType(Data.ActivitySet.Mode);

            var subscriptionType = SubscriptionProxy.instance.CurrentSubscription.Type;
            if( Data.IsGameType &&
                (subscriptionType == SubscriptionVO.SubscriptionType.StudentsApp) ||
                (subscriptionType == SubscriptionVO.SubscriptionType.DigitalBook))
                rcfLoader.SubscribeToGameEvents();

            DispatchSetup(true);
            CurrentModule.OnLoaded();
            EventStarted(Data.ActivitySet);
            Data.StartTimer(Data.TimeLimit > 0);
        }

        /// <summary>
        /// Applies only to a student with both a module and data. Story reading, flashcard,
        /// default-gradable and answer-key sets submit progress with no result, an empty JSON
        /// object and the elapsed real time.
        /// </summary>
        public void WillEndActivity()
        {
            if(CurrentModule != null && Data != null && UserProxy.instance.IsStudent)
            {
                if((Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.StoryReading) ||
                   (Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.Flashcard) ||
                   (Data.ActivitySet.gradableType == default(ActivityVO.GradableType)) ||
                   (Data.ActivitySet.gradableType == ActivityVO.GradableType.AnswerKey))
                {
                    var delta = CurrentModule.SubmitProgress(Data.ActivitySet,null, "{}", Data.RealTimeElapsed);
                }
            }
            
        }

        /// <summary>
        /// Message names that match no case fall through the switch and are ignored.
        /// </summary>
        private void HandleRCFMessage(RCFLoader sender, BrowserMessage message)
        {
            switch (message.Name)
            {
                case "checkedAnswersItemBased":
                    var checkedJson = JObject.Parse(message.Response.ToString());
                    var answeredItem = checkedJson.SelectToken("$.item").ToString();
                    var entries = checkedJson.SelectToken("$.answers");

                    // An item with no recorded points counts as worth 1. An item registered by
                    // incrementPointsAvailable with 3 points makes this result worth 3.
                    var points = 1;
                    if (Data.PointsPerItem.ContainsKey(answeredItem))
                        points = Data.PointsPerItem[answeredItem];

                    var itemResult = new ActivityResult(entries, points);
                    var passedItem = CurrentModule.CheckAnswers(itemResult);

                    // The correct or wrong sound follows the module's pass verdict.
                    PlayAudio(passedItem ? questionCorrect : questionWrong);
                    break;

                // Controls appearance of button
                case "submitNextButtonIsAvailable":
                    Debug.Log("Show one-by-one: " + message.ResponseString);
                    // Any response that starts with t in either case counts as true, for example
                    // True or t.
                    CurrentModule.SetNextAnswerButtonAvailable(message.ResponseString.ToLower().StartsWith("t"));
                    break;

                // Response to a NextAnswer (module-dependent) action
                case "nextAnswerAvailable":
                    // Here only the exact word true, in any case, counts as available.
                    var nextAvailable = message.ResponseString.ToLower() == "true";
                    CurrentModule.NextAnswerAvailable(nextAvailable);
                    break;

                case "submitPointsAvailable":
                    var pointsAvailable = 0;
                    // A reply that does not parse as an integer leaves pointsAvailable at 0. For
                    // example, 12 sets 12 and abc sets 0.
                    int.TryParse(message.Response.ToString(), out pointsAvailable);
                    Data.SetPointsAvailable(pointsAvailable);
                    break;

                case "incrementPointsAvailable":
                    var pointsIncrease = 0;
                    JObject pointsJson = JObject.Parse(message.Response.ToString());
                    var item = pointsJson.SelectToken("$.item").ToString();
                    int.TryParse(pointsJson.SelectToken("$.points").ToString(), out pointsIncrease);
                    // Adds to the running total and records this item's share, which
                    // checkedAnswersItemBased reads back.
                    Data.AddPointsAvailable(pointsIncrease);
                    Data.PointsPerItem.Add(item, pointsIncrease);
                    break;

                case "checkedAnswers":
                    // Only closed-gradable sets score checked answers, and they score them against
                    // the whole set's points.
                    if(Data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.ClosedGradable)
                    {
                        var result = new ActivityResult(message.Response, Data.CurrentPointsAvailable);
                        var passed = CurrentModule.CheckAnswers(result);
                    }
                    break;

                case "storyEventRaised":
                    // bool.Parse throws a FormatException unless each flag is the text true or
                    // false.
                    bool storyHasQuestions = bool.Parse(message.Response.SelectToken("$.hasQuestions").ToString());
                    bool storyIsCoverPage = bool.Parse(message.Response.SelectToken("$.isCoverPage").ToString());
                    bool storyIsFirstPageAfterCover = bool.Parse(message.Response.SelectToken("$.isFirstPage").ToString());
                    bool storyIsLastPage = bool.Parse(message.Response.SelectToken("$.isLastPage").ToString());
                    CurrentModule.HandleStoryPage(storyHasQuestions,storyIsCoverPage,storyIsFirstPageAfterCover,storyIsLastPage);    
                    break;

                case "submitAnswers":
                    // Only item-based challenges pass the running score; every other mode passes
                    // null.
                    int? currentScore = null;
                    if(Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge)
                    {
                        currentScore = Data.CurrentScore;
                    }
                    var finalResult = new ActivityResult(message.Response, Data.CurrentPointsAvailable,currentScore,Data.ScoredItems);
                    var submission = CurrentModule.CalculateScoreSubmission(finalResult);
                    Debug.Log($"Submit Answers: {message.ResponseString}");
                    // The module decides Passed, and the progress delta and scored items go into
                    // the result that EndActivity hands to EventComplete.
                    var delta = CurrentModule.SubmitProgress(Data.ActivitySet,finalResult, message.ResponseString, Data.RealTimeElapsed);

                    result = new ActivityResultVO(Data.ActivitySet,submission.Passed, delta, finalResult,Data.ScoredItems);
                    EndActivity(result);
                    
                    Data.CurrentHud.ForceUpdate();
                    break;
                case "setAnswers":
                    // Open-gradable answers are stored through StudentProgressProxy and displayed
                    // as points. The result is marked passed and handed to onSeePoints, and the
                    // activity is not ended.
                    var setAnswersResult = new ActivityResult(message.Response, Data.CurrentPointsAvailable,Data.CurrentScore,Data.ScoredItems);
                    Debug.Log("setAnswers from RCF" + message.ResponseString);
                    var setAnswersDelta = StudentProgressProxy.instance.SubmitOpenGradable(Data.ActivitySet, message.ResponseString, Data.RealTimeElapsed, ActivityResultVO.DisplayMode.ShowPoints);
                    result = new ActivityResultVO(Data.ActivitySet,true, setAnswersDelta, setAnswersResult,Data.ScoredItems,ActivityResultVO.DisplayMode.ShowPoints);
                    onSeePoints?.Invoke(result);
                    break;
                
                case "shouldShowControls":
                    break;
                case "gameEventRaised":
                    // Forwards only the event name from the response to the module.
                    CurrentModule.HandleEventRaised(message.Response.SelectToken("$.eventName").ToString());
                    break;
            }
        }
        
        private void HandleResolutionChanged(DisplayProxy sender)
        {
            if (rcfLoader != null)
            {
                rcfLoader.Resize(0, 0, Data.CurrentHud.InteractionAreaHeightTop, Data.CurrentHud.InteractionAreaHeightBottom);
            }
        }

        /// <summary>
        /// A resource error reports a failed setup through DispatchSetup(false).
        /// </summary>
        private void HandleRCFResourceError(string error)
        {
            DispatchSetup(false);
        }
        
        /// <summary>
        /// One source from the sfx group is reused for every clip, so starting a new clip cuts off
        /// the one playing.
        /// </summary>
        private void PlayAudio(AudioClip clip)
        {
            if(audioSource == null)
            {
                audioSource = AudioProxy.instance.GetAudioSource(AudioProxy.instance.sfxGroup);
            }
            audioSource.clip = clip;
            audioSource.Play();
        }
        /// <summary>
        /// Losing focus pauses unless the pause overlay is already open. Regaining focus resumes
        /// only when neither the results overlay nor the pause overlay exists, so a user's pause or
        /// a finished set stays as it is.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if(Data != null)
            {
                if(!focus)
                {
                    if(FindFirstObjectByType<OverlayPause>() == null)
                    {
                        Data.Pause();
                        rcfLoader.PauseActivity();
                    }
                }
                else
                {
                    if(FindFirstObjectByType<OverlayResults>() == null && FindFirstObjectByType<OverlayPause>() == null)
                    {
                        Data.Unpause();
                        rcfLoader.ResumeActivity();
                    }
                }
            }
        }
    }
}
