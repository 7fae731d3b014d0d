/*
 * Drives the results overlay shown after an activity ends, turning an ActivityResultVO into
 * titles, scores, medals, make-point counts, buttons and a reacting guide character. When shown,
 * it first resets every panel, then lets an ActivityResultModule from ModuleFactory configure the
 * screen by calling back into the IResultUI methods at the end of the class. Several of those
 * calls return coroutines that animate score bars, medal progress and point counters. For students
 * it also loads an additive scene holding the guide, plays its reaction, and unloads that scene
 * and its asset bundle on hide. The button handlers relaunch, continue or leave the activity, most
 * of them closing the overlay after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.UMA;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.Components;
using TORLAVAN.View;
using TORLAVAN.Content;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UView;
using DG.Tweening;
using Analytics;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.View;

namespace TORLAVAN.Student.View
{
	public class OverlayResults : AbstractTORLAVANView, IResultUI
	{        
        public TORLAVAN.Student.View.Components.ProfileBadge profileBadge { get; private set; }
	    public Vector3 badgeStart { get; private set; }

        /// <summary>
        /// Used both to load the guide scene additively and to unload it on hide, so the two must
        /// stay the same.
        /// </summary>
        private const string SCENE_NAME = "SceneOverlayResults";
        /// <summary>
        /// Seconds before Close runs after the back, continue and open-gradable close buttons;
        /// Close is started through Invoke by its name, so renaming Close stops these delayed
        /// closes.
        /// </summary>
        private const float SCREEN_CLOSE_DELAY = 0.75f;
        /// <summary>
        /// Speed of the medal progress bar in score points per second: a climb from 7 to 12 points
        /// takes about one second of frames.
        /// </summary>
        private const float POINTS_PER_SEC = 5f;
        
        [Header("Components")]
        [SerializeField] Transform _content;
        [SerializeField] Transform userInfo;
        [SerializeField] Transform skipped;
        [SerializeField] Transform gameOver;
        [SerializeField] Transform progressScore;
        [SerializeField] Transform medal;
        [SerializeField] Transform medalProgressArea;
        [SerializeField] Transform teacherWillGrade;
        [SerializeField] Transform subScore;
        [SerializeField] Transform highScore;
        [SerializeField] Transform buttons;
        
        [SerializeField] Image _imageOverlay;
        [SerializeField] Image _imageMedalBig;
        [SerializeField] Image _imageMedalProgress;
        [SerializeField] GameObject medalBronzeHighscore;
        [SerializeField] GameObject medalSilverHighscore;
        [SerializeField] GameObject medalGoldHighscore;
        /// <summary>
        /// Width holder for the high-score medal row; CheckMedalActive narrows it as more medals
        /// are shown.
        /// </summary>
        [SerializeField] RectTransform medalPedding;
        [SerializeField] Text _textTitle;
        [SerializeField] Text _textName;
        [SerializeField] Text _textMakePoints;
        /// <summary>
        /// Every text in this array shows the same make-point amount; the parent of each is used as
        /// its visible frame.
        /// </summary>
        [SerializeField] Text[] _textMakePointsDelta;
        [SerializeField] Text _textScoreProgress;
        [SerializeField] Text textHighScore;
        [SerializeField] ActivityHUDProgress testProgress;
        [SerializeField] Slider medalProgress;
        [SerializeField] Button _buttonReplay;
        [SerializeField] Button _buttonMenu;
        [SerializeField] Button _buttonContinue;
        [SerializeField] Sprite iconClose;
        [SerializeField] Image exitButtonImage;

        [SerializeField] private GameObject _OGMessageContent;
        [SerializeField] Text _textOGMessage;

        [SerializeField] Image _iconMakepoints;
        
        [SerializeField] GameObject _OGControls;
        [SerializeField] GameObject _seePointControls;
        [SerializeField] Button _buttonSeePointsClose;
        [SerializeField] Button _buttonSeePointsRetry;
        [SerializeField] Text seePointScoreText;
        [SerializeField] GameObject seePointScoreParent;

        
        [Header("Audio")]
        [SerializeField] CharacterAudioGroup _resultsBadge;
        [SerializeField] CharacterAudioGroup _resultsFail;
        [SerializeField] CharacterAudioGroup _resultsSuccess;
        [SerializeField] CharacterAudioGroup _resultsHigh;
        [SerializeField] CharacterAudioGroup _resultsHighFive;
        [SerializeField] AudioSource progressBarAudio;
        [SerializeField] AudioClip bronzeMedalClip;
        [SerializeField] AudioClip silverMedalClip;
        [SerializeField] AudioClip goldMedalClip;
        [SerializeField] AudioClip genericMedalClip;
        
        [Header("Sprites")]
        [SerializeField] Sprite[] _spriteMedals;

        
        public Text Title { get { return _textTitle; } }
        public Text OGMessage { get { return _textOGMessage; } }
        
        public UMACharacterController guide { get; private set; }
        
		/// <summary>
		/// Set only while the guide waits for the high-five tap.
		/// </summary>
		bool _locked;
        ActivityResultVO _result;
        AbstractActivityView viewActivity;
        GameObject _prompt;
        Transform _cameraCharacter;
        RCFInputBlocker blocker;
        /// <summary>
        /// Created in ConfigureScreenForResult and holds this view as its IResultUI, so its calls
        /// land back in the methods of this class.
        /// </summary>
        ActivityResultModule CurrentModule;

        /// <summary>
        /// Read once in OnCreate; decides whether the guide scene is loaded and unloaded and
        /// whether user info, medals and continue are shown.
        /// </summary>
        private bool _isStudent;

        [SerializeField] Animator challengeProgressAnimator;
        [SerializeField] Animator challengeMedalAnimator;

        #region UIViewController Implementation
		/// <summary>
		/// Registers everything that OnDestroy and DestroyView later undo: the input blocker, the
		/// overlay camera and the controller show and hide handlers.
		/// </summary>
		protected override void OnCreate()
		{
			Debug.Log("Result UI opened");
            
            WebviewManager.SetKeyBoardDeactive();

            _isStudent = TORLAVAN.Model.UserProxy.instance.IsStudent;
            RCFLoader loader = GameObject.FindObjectOfType<RCFLoader>();
            // Input stays blocked for the overlay's whole life; the blocker is disposed only in
            // OnDestroy.
            blocker = new RCFInputBlocker(loader, this);
            blocker.BlockInput();
			_buttonReplay.onClick.AddListener(HandleButtonReplayEvent);
			_buttonMenu.onClick.AddListener(HandleButtonBackEvent);
			_buttonContinue.onClick.AddListener(HandleButtonContinueEvent);

            // When a control bar is present, the exit button shows the close icon instead of its
            // default sprite.
            if(GameObject.FindObjectOfType<OverlayControlbar>() != null)
            {
                exitButtonImage.sprite = iconClose;
            }
			
			_controller.EventShowStart += HandleEventShowStart;
			_controller.EventHideComplete += HandleEventHideComplete;

            CharacterGuide currentGuide = StudentProxy.instance.guide;
            // All five audio groups get the current guide so their random clips match the
            // student's chosen character.
            _resultsBadge.SetCharacterGuide(currentGuide);
            _resultsFail.SetCharacterGuide(currentGuide);
            _resultsSuccess.SetCharacterGuide(currentGuide);
            _resultsHigh.SetCharacterGuide(currentGuide);
            _resultsHighFive.SetCharacterGuide(currentGuide);

			// The overlay's own camera is added here and removed in OnDestroy; both look up the
			// UnityOverlay object by name.
			GameObject.Find("UnityOverlay").GetComponent<UnityOverlay>().AddCamera(transform.GetComponentInChildren<Camera>());

            progressBarAudio.outputAudioMixerGroup = AudioProxy.instance.sfxGroup;
		}

		/// <summary>
		/// Undoes OnCreate: removes the overlay camera when both the overlay and this transform
		/// still exist, disposes the input blocker, and puts the backend back online if it was left
		/// offline.
		/// </summary>
		private void OnDestroy()
		{
			GameObject unityOverlay = GameObject.Find("UnityOverlay");
			if(unityOverlay && transform)
			{
				UnityOverlay overlay = unityOverlay.GetComponent<UnityOverlay>();
				if(overlay)
				{
					overlay.RemoveCamera(transform.GetComponentInChildren<Camera>());
				}
			}
            blocker.Dispose();
            if(BackendProxy.instance != null && !BackendProxy.instance.IsOnline)
            {
                BackendProxy.instance.SetOnline(true);
            }
        }

        /// <summary>
        /// Removes the show and hide handlers added in OnCreate so the controller no longer calls
        /// into this destroyed view.
        /// </summary>
        public override void DestroyView ()
        {
            _controller.EventShowStart -= HandleEventShowStart;
            _controller.EventHideComplete -= HandleEventHideComplete;

            base.DestroyView ();
        }

		/// <summary>
		/// Order matters: the screen is reset and configured by the module first, open-gradable
		/// controls then override the buttons, and SetContentObject runs last so it sees the final
		/// state of the content panels.
		/// </summary>
		protected override void OnShowStart (object data)
		{
            Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Activity Result Screen");
			_result = data as ActivityResultVO;
            // A skipped activity counts as a success for the sound below and selects the skipped
            // panel in SetGameOver.
            var isSkipped = StudentProgressProxy.instance.IsActivitySkipped(_result.ActivitySet);
            ConfigureScreenForResult(_result, isSkipped);
			viewActivity = UnityEngine.Object.FindObjectOfType<AbstractActivityView>();
			
			_textName.text = TORLAVAN.Model.UserProxy.instance.AuthedUser.fullName;

            if(_isStudent)
            {
			    // Only students load the guide scene; UnloadScene checks the same flag, so
			    // non-students never unload it.
			    StartCoroutine(LoadScene());
            }
			if (_result.Passed | isSkipped)
			{
				AudioProxy.instance.Play("activityComplete", "Interface");
			}
			else
			{
				AudioProxy.instance.Play("gameOverLives", "Interface");
			}

			_imageOverlay.gameObject.SetActive(true);
			// The dark overlay starts fully transparent and fades to 70 percent opacity over 0.3
			// seconds.
			_imageOverlay.color = _imageOverlay.color.WithAlpha(0);
			_imageOverlay.DOColor(_imageOverlay.color.WithAlpha(0.7f), 0.3f, false).SetEase(Ease.OutQuad);

            if(_result.ActivitySet.gradableType == ActivityVO.GradableType.OpenGradable)
            {
                ConfigureControlsForOpenGradable();
            }

            SetContentObject();
			base.OnShowStart (data);
		}

        /// <summary>
        /// Shows the content container only if at least one panel after child 0 is active in the
        /// hierarchy; with no panels switched on, the whole container stays hidden.
        /// </summary>
        private void SetContentObject()
        {
            var someEnabled = false;

            for(int i = 1; i < _content.childCount; i++)
            {
                if(_content.GetChild(i).gameObject.activeInHierarchy)
                {
                    someEnabled = true;
                    break;
                }
            }

            _content.gameObject.SetActive(someEnabled);
        }

        private void DisableAllContent()
        {
            for(int i = 1; i < _content.childCount; i++)
            {
                _content.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Open-gradable activities hide the make-point icon and the normal buttons, then show
        /// either the teacher's score with close and retry, or a locked message with a single close
        /// button.
        /// </summary>
        private void ConfigureControlsForOpenGradable()
        {
            _iconMakepoints.gameObject.SetActive(false);
            
            DisableOtherControls();
            DisableContinue();
            DisableRetry();

            if(_result.displayMode == ActivityResultVO.DisplayMode.ShowPoints)
            {
                // Shows the teacher score as score slash maximum, for example 8/10, taken from the
                // current notification.
                seePointScoreText.text = NotificationProxy.instance.currentNotification.teacherScoreVO.TeacherScore + "/" +
                                    NotificationProxy.instance.currentNotification.teacherScoreVO.MaxScore;

                _buttonSeePointsClose.onClick.AddListener(()=> {CloseOverlay(this);});
                // Retry closes this overlay before relaunching the same activity set in reattempt
                // mode with the result control bar.
                _buttonSeePointsRetry.onClick.AddListener(()=>
                {
                    CloseOverlay(this);
                    StudentModuleProxy.instance.LaunchActivity(_result.ActivitySet, typeof(ActivityResult.OverlayActivityResultControlbar),
                        RCF.ViewMode.Reattempt);
                    Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Try Again");
                });

                EnableSeePointsControls();
            }
            else
            {
                // Uses the first Button found under the open-gradable controls as their close
                // button.
                _OGControls.GetComponentInChildren<Button>().onClick.AddListener(HandleOGCloseEvent);
                EnableOGLockedControls();
            }
        }

        private void EnableOGLockedControls()
        {
            _OGControls.SetActive(true);
            _OGMessageContent.SetActive(true);
        }

        private void EnableSeePointsControls()
        {
            seePointScoreParent.SetActive(true);
            _seePointControls.SetActive(true);
        }

        private void DisableOtherControls()
        {
            buttons.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the screen before the module configures it: every optional panel and high-score
        /// medal is hidden, the base make points and test progress are written, and user info and
        /// continue appear only for students.
        /// </summary>
        private void DisableControls()
        {
            _textMakePoints.text = _result.ProgressChanges.PreviousMakePoints.ToString();
            testProgress.UpdateProgress(_result.FinalResult.Score, _result.FinalResult.MaxScore, _result.ActivitySet.PassPercentage);

            DisableAllContent();
            userInfo.gameObject.SetActive(_isStudent);
            subScore.gameObject.SetActive(false);
            medalProgressArea.gameObject.SetActive(false);
            highScore.gameObject.SetActive(false);
            medalBronzeHighscore.SetActive(false);
            medalSilverHighscore.SetActive(false);
            medalGoldHighscore.SetActive(false);
            _buttonContinue.gameObject.SetActive(_isStudent);

            // Make points are shown only to a student who is not in student-book mode and only for
            // activities that are not open-gradable; everyone else has the field and its parent
            // hidden.
            if (_isStudent && 
                !TORLAVAN.Model.UserProxy.instance.IsStudentBook && 
                _result.ActivitySet.gradableType != ActivityVO.GradableType.OpenGradable)
            {
                SetMakePointsDelta(_result.ProgressChanges);
                _textMakePoints.text = _result.ProgressChanges.PreviousMakePoints.ToString();
            }
            else
            {
                _textMakePoints.gameObject.SetActive(false);
                _textMakePoints.transform.parent.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Asks ItemProxy to award craft points for the progress change and writes the returned
        /// amount into every delta text, showing their frames only when the amount is above zero.
        /// </summary>
        private void SetMakePointsDelta(RCF.ProgressDelta progressChanges)
        {
            var makePoints = TORLAVAN.Model.ItemProxy.instance.AwardCraftPoints(progressChanges);
            for(int i=0; i < _textMakePointsDelta.Length; i++)
            {
                _textMakePointsDelta[i].transform.parent.gameObject.SetActive(makePoints > 0);
                _textMakePointsDelta[i].text = makePoints.ToString();
            }
        }
        
        /// <summary>
        /// The module receives this view as both its result UI and owner, plus the student,
        /// student-book and skipped flags, and decides which sequences below to run.
        /// </summary>
        private void ConfigureScreenForResult(ActivityResultVO result, bool skipped)
        {
            DisableControls();
            CurrentModule = ModuleFactory.CreateActivityResultModule(this, result, this);
            CurrentModule.Configure(_isStudent, 
                TORLAVAN.Model.UserProxy.instance.IsStudentBook, skipped);
        }
        
        /// <summary>
        /// Returns the coroutine so the module can yield on it until the medal animation is
        /// triggered.
        /// </summary>
        public YieldInstruction DisplayMedalIcon(ActivityResultVO result, bool passedJustNow)
        {
            return StartCoroutine(DoDisplayMedalIcon(result, passedJustNow));
        }

        /// <summary>
        /// Non-students get no medal. A medal passed just now waits half a second, plays the chime
        /// for the current medal and uses the CompleteMedalMP trigger; otherwise CompleteMedal
        /// fires at once.
        /// </summary>
        IEnumerator DoDisplayMedalIcon(ActivityResultVO result, bool passedJustNow)
        {
            if(!_isStudent) yield break;

            medal.gameObject.SetActive(true);
            _imageMedalBig.sprite = GetMedalImage(result.ActivitySet);
            var trigger = "CompleteMedal" + (passedJustNow ? "MP" : "");
            if (passedJustNow)
            {
                yield return new WaitForSeconds(0.5f);
                PlayProgressBarChime(result.ProgressChanges.CurrentMedal);
            }
            
            medal.gameObject.GetComponent<Animator>().SetTrigger(trigger);
        }

        Sprite GetMedalImage(ActivitySetVO activitySet)
        {
            return GetMedalImage(StudentProgressProxy.instance.GetCurrentMedal(activitySet));
        }
        
        Sprite GetMedalImage(Medal medal)
        {
            return _spriteMedals[(int)medal];
        }
        
        Sprite GetNextMedalImage(Medal currentMedal)
        {
            return GetMedalImage(GetNextMedal(currentMedal));
        }
        
        /// <summary>
        /// Returns the medal whose enum value is one higher, clamped to the range 0 to 5, so the
        /// highest value maps to itself.
        /// </summary>
        public Medal GetNextMedal(Medal currentMedal)
        {
            return (Medal)Mathf.Clamp((int)currentMedal + 1, 0, 5);
        }
        
        protected override void OnHideStart ()
		{
			StartCoroutine (UnloadScene ());

            Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("Activity Result Screen");
        }

        
        /// <summary>
        /// Students wait for the additive scene to unload and then drop its asset bundle;
        /// OnHideComplete runs in every case, after the unload when there is one.
        /// </summary>
        IEnumerator UnloadScene ()
		{
            if(_isStudent)
            {
                yield return SceneManager.UnloadSceneAsync (SCENE_NAME);
                AssetBundleService.UnloadAssetBundle ("view/scene_results", true, true);
            }
            
            OnHideComplete ();
        }

        /// <summary>
        /// After the additive load finishes, the guide, character camera and tutorial prompt are
        /// found by object name in the new scene; the prompt is hidden until the high-five step in
        /// CharacterSequence.
        /// </summary>
        IEnumerator LoadScene()
        {
            yield return SceneManager.LoadSceneAsync(SCENE_NAME, LoadSceneMode.Additive);
            
            guide = GameObject.Find("ResultsGuide").GetComponent<UMACharacterController>();
            _cameraCharacter = GameObject.Find("CameraCharacter").transform;

            _prompt = GameObject.Find("PrefabTutorialPrompt");
            if(_prompt != null)
            {
                _prompt.SetActive(false);
            }

            // Picks the character recipe from the student's guide and the current guide type,
            // loads it from Resources and builds the character before its reaction sequence
            // starts.
            string recipeName = UMADefsGuides.GetRecipeNameForGuide(StudentProxy.instance.CurrentStudent.guide, ItemProxy.instance.CurrentGuideType);
            Debug.Log(recipeName);
            var recipe = Resources.Load<UMACharacterRecipe>(recipeName);
            guide.LoadCharacter(recipe, true);
            if(guide != null)
            {
                StartCoroutine(CharacterSequence());
            }

        }
        
        /// <summary>
        /// Waits for the guide to reach Idle, then picks a reaction: a pass plays a high clip and
        /// either a high five or a thumbs up, a skip plays a high clip with no animation, and any
        /// other result plays a fail clip with the Failed animation.
        /// </summary>
        public IEnumerator CharacterSequence()
        {
            while (guide.state != CharacterState.Idle)
                yield return null;

            string animation = "LookAroundShort";

            if (IsActivityPassed(_result))
            {
                guide.PlaySound(_resultsHigh.GetRandom());
                animation = UnityEngine.Random.value > 0.5f ? "HighFiveStart" : "OneThumbUp";
            }
            else if (IsActivitySkipped())
            {
                guide.PlaySound(_resultsHigh.GetRandom());
                animation = "";
            }
            else
            {
                guide.PlaySound(_resultsFail.GetRandom());
                animation = "Failed";
            }
            float duration = guide.PlayAnimation(animation);

            // A high five holds the sequence until the first left mouse press, with the tutorial
            // prompt visible meanwhile, then plays the slap sound and the end and thumbs-up
            // animations in turn.
            if (animation == "HighFiveStart") //its a high five, changing to high five idle
            {
                yield return new WaitForSeconds(0.5f);                  //wait for charater high five to be loaded
                _locked = true;
                if(_prompt != null) _prompt.SetActive(true);
                while (!Input.GetMouseButtonDown(0)) yield return null; //wait for user to interact
                if (_prompt != null) _prompt.SetActive(false);
                _locked = false;

                AudioProxy.instance.Play("highFiveSlap", "Interface");
                yield return new WaitForSeconds(guide.PlayAnimation("HighFiveEnd"));
                yield return new WaitForSeconds(guide.PlayAnimation("OneThumbUp"));
            }
            else yield return new WaitForSeconds(duration);

            // Returning to Idle marks the reaction as finished.
            guide.state = CharacterState.Idle;

        }

        /// <summary>
        /// Item-based challenges count as passed only with a final score above 2, so a score of 2
        /// gives false even when Passed is set; every other mode returns Passed directly.
        /// </summary>
        private bool IsActivityPassed(ActivityResultVO result)
        {            
            return result.ActivitySet.Mode != ActivitySetVO.ActivityMode.ItemBasedChallenge || result.FinalResult.Score > 2 ? result.Passed : false;
        }

        private bool IsActivitySkipped()
        {
            return StudentProgressProxy.instance.IsActivitySkipped(_result.ActivitySet);
        }

		protected override void OnViewUpdate ()
		{
			if (_locked)
			{
				return;
			}
		}

		void Close()
		{
			CloseOverlay(this);
		}

		/// <summary>
		/// Stops the activity timer and restarts the activity before closing; unlike the other
		/// buttons it closes at once instead of after the delay.
		/// </summary>
		void HandleButtonReplayEvent()
		{
			Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Replay Activity");
			viewActivity.StopTime(false);
			viewActivity.Restart();
			
			Close();
		}

        /// <summary>
        /// Writes one amount into every delta text without changing their visibility, unlike
        /// SetMakePointsDelta.
        /// </summary>
        public void SetMakePointsFields(int makePoints)
        {
            for(int i=0; i < _textMakePointsDelta.Length; i++)
            {
                _textMakePointsDelta[i].text = makePoints.ToString();
            }
        }

		void HandleButtonBackEvent()
		{
            // Remote lesson uses the activity result screen in the overlayControlBar so this will be null in that scenario
            if(GameObject.FindObjectOfType<OverlayControlbar>() == null)
            {
                StudentModuleProxy.instance.LaunchIsland(_result.ActivitySet);
            }
            
			Invoke("Close", SCREEN_CLOSE_DELAY);
		}

        /// <summary>
        /// For a locked activity set, disables the HUD Done control and starts disabling the
        /// activity's OG; a StudentsApp subscription with the Locked display mode also returns to
        /// the island. The overlay then closes after the delay.
        /// </summary>
        void HandleOGCloseEvent()
        {
            RCFActivitySetController rcf = GameObject.FindObjectOfType<RCFActivitySetController>();
            if(StudentProgressProxy.instance.IsActivityLocked(_result.ActivitySet))
            {
                rcf.Data.CurrentHud.SetInteractable(RCFUIType.Done, false);
                StartCoroutine(rcf.Data.Loader.DisableActivityOG());

                if(SubscriptionProxy.instance.CurrentSubscription.Type == SubscriptionVO.SubscriptionType.StudentsApp && 
                    _result.displayMode == ActivityResultVO.DisplayMode.Locked)
                {
                    StudentModuleProxy.instance.LaunchIsland(rcf.Data.ActivitySet);
                }
            }

			Invoke("Close", SCREEN_CLOSE_DELAY);
        }
        
		/// <summary>
		/// Outside student-book mode, launches the next activity set of the same lesson, or the
		/// island after the last one; an activity set not found in the list gives index -1, which
		/// launches the first set. Student-book mode moves to the next filtered class activity and
		/// closes at once.
		/// </summary>
		void HandleButtonContinueEvent()
		{
			List<ActivitySetVO> activitySets = CourseProxy.instance.FindLessonForActivity(_result.ActivitySet).activitySets;
			int activitySetIndex = activitySets.IndexOf(_result.ActivitySet);
			int totalActivitySets = activitySets.Count;
			
			if(!TORLAVAN.Model.UserProxy.instance.IsStudentBook)
			{
				// continue to next activity
				if(activitySetIndex < totalActivitySets - 1)
				{
					ActivitySetVO nextActivitySet = activitySets[activitySetIndex + 1];
					StudentModuleProxy.instance.LaunchActivity(nextActivitySet, typeof(ViewActivity), RCF.ViewMode.Standard);
				}
				// back to game board
				else
				{
					StudentModuleProxy.instance.LaunchIsland(_result.ActivitySet);
				}

				Invoke("Close", SCREEN_CLOSE_DELAY);
            }
			else
			{
				ClassLessonProxy.instance.NextFilteredActivity();
				Close();
			}
		}
        
        /// <summary>
        /// Hides this overlay while a profile or teacher settings view opens, and shows it again
        /// once that view has finished hiding.
        /// </summary>
        void HandleEventShowStart(ViewController sender, Type view, ViewDisplayMode mode)
        {
            ShowOrHideThis(view, false);
        }

        void HandleEventHideComplete(ViewController sender, Type view, ViewDisplayMode mode)
        {
            ShowOrHideThis(view, true);
        }

        void ShowOrHideThis(Type view, bool status)
        {
            if(view == typeof(OverlayProfile) || view == typeof(OverlayStudentTeacherSettings))
            {
                gameObject.SetActive(status);

                // The character camera sits in the additive scene, so it is toggled separately and
                // only once LoadScene has found it.
                if(_cameraCharacter != null) _cameraCharacter.gameObject.SetActive(status);
            }
        }

        #endregion

        #region IResultUI Implementation
        public YieldInstruction AnimateMakePoints(int startValue, int targetValue)
        {
            return StartCoroutine(AnimateMakePointsImpl(startValue, targetValue));
        }

        /// <summary>
        /// Counts the make-points text from start to target over one second of unscaled time,
        /// rounding each frame: from 10 to 20 it shows about 15 halfway. The target is written
        /// exactly at the end because the last frame can stop short of it.
        /// </summary>
        IEnumerator AnimateMakePointsImpl(int startValue, int targetValue)
        {
            float duration = 1f;
            float start = Time.unscaledTime;
            float now = start;
            float end = now + duration;

            while(now < end)
            {
                now = Time.unscaledTime;
                float norm = Mathf.InverseLerp(start, end, now);
                float lerped = Mathf.Lerp((float)startValue, (float)targetValue, norm);

                _textMakePoints.text = Mathf.RoundToInt(lerped).ToString();
                yield return null;
            }

            _textMakePoints.text = targetValue.ToString();
        }

        /// <summary>
        /// Restarts the progress audio source from the beginning with the chosen clip and looping
        /// off, so a new medal interrupts any chime still playing.
        /// </summary>
        void PlayProgressBarChime(Medal medal)
        {
            progressBarAudio.Stop();
            progressBarAudio.clip = GetClipForMedal(medal);
            progressBarAudio.loop = false;
            progressBarAudio.time = 0f;
            progressBarAudio.Play();
        }
        
        /// <summary>
        /// Bronze, silver and gold have their own clips; any other medal value plays the generic
        /// clip.
        /// </summary>
        AudioClip GetClipForMedal(Medal medal)
        {
            switch (medal)
            {
                case Medal.Bronze:
                    return bronzeMedalClip;
                    
                case Medal.Silver:
                    return silverMedalClip;
                
                case Medal.Gold:
                    return goldMedalClip;
                
                default:
                    return genericMedalClip;
            }
        }
        
        public void SetProgressText(string text)
        {
            _textScoreProgress.text = text;
            progressScore.gameObject.SetActive(true);
        }

        public void DisableContinue()
        {
            _buttonContinue.gameObject.SetActive(false);
        }
        
        public void DisableRetry()
        {
            _buttonReplay?.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// A skipped activity shows the skipped panel instead of the game-over panel.
        /// </summary>
        public void SetGameOver(bool skipped)
        {
            if(skipped)
            {
                this.skipped.gameObject.SetActive(true);
            }
            else
            {
                gameOver.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Also starts CheckMedalActive, which resizes the medal row a tenth of a second later,
        /// after the medal toggles for this frame have been applied.
        /// </summary>
        public void EnableHighscore(string scoreText)
        {
            textHighScore.text = "High score: " + scoreText;
            highScore.gameObject.SetActive(true);
            StartCoroutine(CheckMedalActive());

        }
        
        public void SetHighscoreMedal(ActivitySetVO activity)
        {
            medalBronzeHighscore.SetActive(StudentProgressProxy.instance.HasBronze(activity));
            medalSilverHighscore.SetActive(StudentProgressProxy.instance.HasSilver(activity));
            medalGoldHighscore.SetActive(StudentProgressProxy.instance.HasGold(activity));
        }

        /// <summary>
        /// Narrows the medal padding by 10 for each active high-score medal, at most 30: two active
        /// medals make it 138 - 20 = 118 wide.
        /// </summary>
        public IEnumerator CheckMedalActive()
        {
            yield return new WaitForSeconds(0.1f);
            int i = 0;
            if (medalBronzeHighscore.activeSelf)
            {
                i += 10;
            }
            if (medalSilverHighscore.activeSelf)
            {
                i += 10;
            }
            if (medalGoldHighscore.activeSelf)
            {
                i += 10;
            }
            i = i >= 30 ? 30 : i;
            medalPedding.sizeDelta = new Vector2(138-i, medalPedding.rect.size.y);

        }

        void IResultUI.SetTestFailed(int correctItems, int totalAnswered, float passPercentage)
        {
            progressScore.gameObject.SetActive(true);
            subScore.gameObject.SetActive(true);
            
            testProgress.UpdateProgress(correctItems, totalAnswered, passPercentage);
        }

        public YieldInstruction ShowChallengeSequence()
        {
            return StartCoroutine(ShowChallengeSequenceImpl());
        }
        
        public YieldInstruction ShowTestSequence()
        {
            return StartCoroutine(ShowTestSequenceImpl());
        }

        public YieldInstruction ShowTeacherGradeSequence()
        {
            return StartCoroutine(ShowTeacherGradeSequenceImpl());
        }

        /// <summary>
        /// Shows the teacher-will-grade panel with the activity title and finishes at once.
        /// </summary>
        IEnumerator ShowTeacherGradeSequenceImpl()
        {
            teacherWillGrade.gameObject.SetActive(true);
            _textTitle.text = LocalisationController.instance.GetString("resultsTitleActivity");
            yield break;
        }

        /// <summary>
        /// Scores of 2 or less get the improve-score title. Progress starts from the points held
        /// before this attempt: an aggregate of 12 with a score of 5 starts the bar at the tier
        /// progress for 7 and animates it up to 12.
        /// </summary>
        IEnumerator ShowChallengeSequenceImpl()
        {
            if (_result.FinalResult.Score <= 2)
            {
                _textTitle.text = LocalisationController.instance.GetString("resultsTitleImproveScore");
            }
            
            EnableHighscore(StudentProgressProxy.instance.GetCurrentHighscore(_result.ActivitySet).ToString());
            SetProgressText(_result.FinalResult.Score.ToString());
            medalProgressArea.gameObject.SetActive(_isStudent);
            
            float aggregateScore = StudentProgressProxy.instance.GetAggregateScore(_result.ActivitySet);
            float currentPoints = (aggregateScore) - (float)_result.FinalResult.Score; //what the points were before
            Medal resultMedal = StudentProgressProxy.GetMedalForScore(_result.ActivitySet, (int)currentPoints);

            var medalTier = StudentProgressProxy.instance.GetMedalTier(_result.ActivitySet, resultMedal);
            float normalizedProgress = medalTier.GetProgress(currentPoints);
            medalProgress.normalizedValue = normalizedProgress;
            _imageMedalProgress.sprite = GetNextMedalImage(resultMedal);

            DrawHighscoreMedals(resultMedal);

            yield return StartCoroutine(AnimateProgressBar(medalProgress, currentPoints, aggregateScore, _result.ProgressChanges));
        }
        
        /// <summary>
        /// After a one-second realtime pause, steps the points toward the destination by
        /// POINTS_PER_SEC per frame time, capped at the gold tier's upper bound. Each time the
        /// rounded-up points reach a new medal, the points restart at that tier's lower bound, the
        /// make points for that medal are counted up and the medal animations and chime play. A
        /// start already in gold fills the bar and ends.
        /// </summary>
        IEnumerator AnimateProgressBar(Slider bar, float startValue, float destinationValue, ProgressDelta progressDelta)
        {
            yield return new WaitForSecondsRealtime(1f);

            float currentPoints = startValue;
            Medal medal = StudentProgressProxy.GetMedalForScore(_result.ActivitySet, Mathf.CeilToInt(currentPoints));

            if (medal == Medal.Gold)
            {
                bar.normalizedValue = 1f;
                yield break;
            }
            
            // When present, SplitMakePoints gives one amount per medal gained, read in order
            // through medalIndex; otherwise every medal shows AwardedMakePoints.
            var toAdd = progressDelta.SplitMakePoints;
            var tierMax = StudentProgressProxy.instance.GetMedalTier(_result.ActivitySet, Medal.Gold);
            float max = tierMax.UpperBound;
            destinationValue = Mathf.Min(destinationValue, max);
            int medalIndex = 0;

            int makePointsDisplayed = _result.ProgressChanges.PreviousMakePoints;
            
            while (currentPoints < destinationValue)
            {
                currentPoints = Mathf.MoveTowards(currentPoints, destinationValue, Time.deltaTime * POINTS_PER_SEC);
                var tier = StudentProgressProxy.instance.GetMedalTier(_result.ActivitySet, medal);
                bar.normalizedValue = tier.GetProgress(currentPoints);

                Medal medalNow = StudentProgressProxy.GetMedalForScore(_result.ActivitySet, Mathf.CeilToInt(currentPoints));
                int prevMakePoints = _result.ProgressChanges.PreviousMakePoints;
                if (medalNow != medal)
                {
                    medal = medalNow;
                    var newMedalTier = StudentProgressProxy.instance.GetMedalTier(_result.ActivitySet, medal);
                    currentPoints = newMedalTier.LowerBound;
                    bar.normalizedValue = 1f;

                    // makePointsDisplayed keeps a running total across medals, so a second medal
                    // counts up from the total already shown after the first one.
                    int toDisplay = progressDelta.AwardedMakePoints;
                    
                    if (toAdd != null)
                    {
                        toDisplay = toAdd[medalIndex];
                    }

                    _textMakePoints.text = Mathf.RoundToInt(makePointsDisplayed).ToString();
                    makePointsDisplayed += toDisplay;
                    SetMakePointsFields(toDisplay);
                    AnimateMakePoints(prevMakePoints, makePointsDisplayed);
                    
                    challengeMedalAnimator.SetTrigger("MedalChallenge");
                    challengeProgressAnimator.SetTrigger("ProgressBarComplete");
                    DrawHighscoreMedals(medalNow);
                    PlayProgressBarChime(medalNow);
                    yield return new WaitForSeconds(1f);
                    bar.normalizedValue = 1f;
                    _imageMedalProgress.sprite = GetNextMedalImage(medalNow);

                    medalIndex++;
                }

                yield return null;
            }

            // Leaves the bar at the final progress inside the last medal's tier.
            var lastTier = StudentProgressProxy.instance.GetMedalTier(_result.ActivitySet, medal);
            float lastNorm = lastTier.GetProgress(currentPoints);
            bar.normalizedValue = lastNorm;
        }

        /// <summary>
        /// Fills the test bar over two seconds from zero to the score. A first pass sets the
        /// activity title before and the CompleteMedalMP trigger with awarded make points after the
        /// fill; a replay pass sets the pass title and the CompleteMedal trigger at once.
        /// </summary>
        IEnumerator ShowTestSequenceImpl()
        {
            progressScore.gameObject.SetActive(true);
            subScore.gameObject.SetActive(true);
            
            testProgress.UpdateProgress(_result.FinalResult.Score, _result.FinalResult.MaxScore, _result.ActivitySet.PassPercentage);
            medal.gameObject.SetActive(_isStudent);
            _imageMedalBig.sprite = GetMedalImage(_result.ActivitySet);

            float count = _result.FinalResult.Score;
            float target = _result.FinalResult.MaxScore;
            var passedDelta = _result.ProgressChanges.PassedDelta;

            if(passedDelta == PassedState.Passed)
            {
                _textTitle.text = LocalisationController.instance.GetString("resultsTitleActivity");
            }
            else if(passedDelta == PassedState.ReplayPassed)
            {
                _textTitle.text = LocalisationController.instance.GetString("resultsTitlePass");
                medal.gameObject.GetComponent<Animator>().SetTrigger("CompleteMedal");
            }
            
            testProgress.UpdateProgress(0f, count, _result.ActivitySet.PassPercentage);
            yield return StartCoroutine(AnimateTestProgress(count, target, _result.ActivitySet.PassPercentage));

            if(passedDelta == PassedState.Passed)
            {
                SetMakePointsFields(_result.ProgressChanges.AwardedMakePoints);
                medal.gameObject.GetComponent<Animator>().SetTrigger("CompleteMedalMP");
            }
        }
        
        /// <summary>
        /// Animates the bar over two seconds of unscaled time, then fires ProgressBarComplete only
        /// when the raised count is above target times threshold: a score of 7 out of 10 with
        /// threshold 0.7 becomes 8, which is above 7, while a score of 6 becomes 7, which is not.
        /// </summary>
        IEnumerator AnimateTestProgress(float count, float target, float threshold)
        {
            float desiredDuration = 2f;
            float start = Time.unscaledTime;
            float end = start + desiredDuration;
            float now = start;

            count += 1f; // account for the stupid numbers
            testProgress.UpdateProgress(0f, target, _result.ActivitySet.PassPercentage);

            while (now < end)
            {
                now = Time.unscaledTime;
                float norm = Mathf.InverseLerp(start, end, now);
                float lerped = Mathf.Lerp(0f, count, norm);

                testProgress.UpdateProgress(lerped, target, threshold);
                yield return null;
            }

            testProgress.UpdateProgress(count, target, threshold);
            if(count > (target * threshold))
            {
                testProgress.gameObject.GetComponent<Animator>().SetTrigger("ProgressBarComplete");
            }
        }

        /// <summary>
        /// Medals build on each other: gold also shows silver and bronze, silver also shows bronze,
        /// and any other medal shows none.
        /// </summary>
        void DrawHighscoreMedals(Medal medal)
        {
            bool hasGold = medal == Medal.Gold;
            bool hasSilver = hasGold || medal == Medal.Silver;
            bool hasBronze = hasSilver || medal == Medal.Bronze;
            medalBronzeHighscore.SetActive(hasBronze);
            medalSilverHighscore.SetActive(hasSilver);
            medalGoldHighscore.SetActive(hasGold);
        }
        #endregion
	}
}
