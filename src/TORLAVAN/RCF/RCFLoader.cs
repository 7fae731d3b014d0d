/*
 * Drives the embedded RCF player page. Init starts the browser with HUD margins, LoadURL stores
 * width and platform and loads the player HTML, and OnLoaded then calls the page's main function
 * with the manifest, CDN and library paths. LoadActivity makes sure activity data is present
 * before calling loadActivity in the page, and most other public methods forward a single
 * JavaScript call. HandleMessage tracks library and content loading and passes other messages on
 * as EventMessage. IsActivityLoaded is reset by LoadActivity and set by the contentLoaded message,
 * and it gates the coroutines that wait for the activity before calling JavaScript.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using ZenFulcrum.v3.EmbeddedBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Path = System.IO.Path;

namespace TORLAVAN.RCF
{
	public class RCFLoader : BrowserManager
	{
		public delegate void RCFLoaderEvent(RCFLoader sender);
		public delegate void RCFLoaderMessageEvent(RCFLoader sender, BrowserMessage message);
		public delegate void RCFLoaderErrorEvent(RCFLoader sender, string error);

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check.
		/// </summary>
		public event RCFLoaderEvent EventLibraryLoaded = delegate { };
		public event RCFLoaderEvent EventActivityLoaded = delegate { };
		public event RCFLoaderMessageEvent EventMessage = delegate { };

		//-------------------------------------------
		// Debug hacking flags
		public static string debugURL = "http://jplayer.org/latest/demo-01-video/";
		/// <summary>
		/// When set, LoadURL opens debugURL instead of the player and reports the activity as
		/// loaded at once.
		/// </summary>
		public static bool DebugLoadDebugSite = false;
		/// <summary>
		/// When set, ImplementWorkaround sizes the browser to the real pixel area instead of the
		/// fixed 768-pixel height.
		/// </summary>
		public static bool disableWorkaround = false;

		public const string kRCFPlayerPath = "RCFPlayer/RCFUnityPlayer.html";
		/// <summary>
		/// Fixed browser height used by ImplementWorkaround; the width is scaled to keep the aspect
		/// ratio of the area left between the HUDs.
		/// </summary>
		private const float WORKAROUND_HEIGHT = 768;

		public bool IsInitialised { get; private set; }
		public bool IsActivityLoaded { get; private set; }
		/// <summary>
		/// Every object currently blocking input; page interaction is enabled only while this list
		/// is empty.
		/// </summary>
		private List<object> inputBlockers = new List<object>();
		[SerializeField] private UnityOverlay _overlay;
		private string activityMinWidth;
		private string platform;
		private string _manifestPath;
		private string _playerPath;
		private string _cdnPath;
		private string version;
		private int hudHeightBottom;
		private int hudHeightTop;

		/// <summary>
		/// Stores the paths and HUD heights and starts a full-screen browser; IsInitialised stays
		/// false until DispatchInit runs.
		/// </summary>
		public void Init(int hudHeightBottom, int hudHeightTop, string contentPath, string cachePath, string manifestPath, string cdnPath, string version, string playerPath = kRCFPlayerPath)
		{
			this.hudHeightBottom = hudHeightBottom;
			this.hudHeightTop = hudHeightTop;
			this.version = version;

			IsInitialised = false;
			_manifestPath = manifestPath;
			_cdnPath = cdnPath;
			_playerPath = playerPath;

			StartBrowser(UnityEngine.Screen.width, Screen.height, contentPath, cachePath, _overlay, 0, 0, hudHeightTop, hudHeightBottom, true);
		}

		/// <summary>
		/// Only the top and bottom margins are stored, so later interaction changes and the
		/// workaround use them; left and right reach only Resize.
		/// </summary>
		public void UpdateHudHeight(int marginBottom, int marginTop = 0, int marginLeft = 0, int marginRight = 0)
		{
			hudHeightBottom = marginBottom;
			hudHeightTop = marginTop;
			Resize(marginLeft, marginRight, marginTop, marginBottom);
		}

		/// <summary>
		/// Adding the same blocker twice has no effect and removing one that is not held does
		/// nothing; only real changes refresh the interaction state.
		/// </summary>
		public void AddInputBlocker(object blocker)
		{
			if (!inputBlockers.Contains(blocker))
			{
				inputBlockers.Add(blocker);
				HandleRCFInput();
			}
		}
		public void RemoveInputBlocker(object blocker)
		{
			if (inputBlockers.Contains(blocker))
			{
				inputBlockers.Remove(blocker);
				HandleRCFInput();
			}
		}

		/// <summary>
		/// Paths that begin with "http", including https, stay remote URLs; anything else is turned
		/// into a local URL with the browser's local prefix.
		/// </summary>
		protected override void SetPaths(string dataPath)
		{
			_manifestPath = _manifestPath.StartsWith("http") ? _manifestPath : BrowserNative.LocalUrlPrefix + _manifestPath;
			_cdnPath = _cdnPath.StartsWith("http") ? _cdnPath : BrowserNative.LocalUrlPrefix + _cdnPath;
			Debug.Log("LOADING RCF: " + _manifestPath + " " + _cdnPath);
		}

		protected override void DispatchInit()
		{
			Debug.Log("<color=green>" + Time.realtimeSinceStartup + " Browser initialized</color>");
			IsInitialised = true;
			// The browser is resized before the base dispatch runs.
			ImplementWorkaround();
			base.DispatchInit();
		}


		protected override void ImplementWorkaround()
		{
			if (!disableWorkaround)
			{

			// Example: a 1920x1080 screen with HUD heights 100 and 80 leaves 900 pixels, a ratio
			// of about 2.133, so the browser becomes 1638x768.
			float ratio = (float)Screen.width / (Screen.height - hudHeightBottom - hudHeightTop);
			float height = WORKAROUND_HEIGHT;
			float width = height * ratio;
			browser.Resize((int)width, (int)height);

			}
			else
			{
				browser.Resize(Screen.width, Screen.height - hudHeightBottom - hudHeightTop);
			}
		}

		private void HandleRCFInput()
		{
			// Interaction is on only when there are no blockers, and it uses the current HUD
			// heights.
			SetInteraction(inputBlockers.Count == 0, hudHeightBottom, hudHeightTop);
		}

		/// <summary>
		/// activityMinWidth and platform are kept for OnLoaded, which passes them to the page's
		/// main function, so they must be set before the player finishes loading.
		/// </summary>
		public void LoadURL(string activityMinWidth, string platform)
		{
			this.activityMinWidth = activityMinWidth;
			this.platform = platform;
			string playerFilePath = Path.Combine(dataPath, _playerPath);
			Debug.Log("<color=yellow>[RCFLoader] Loading player: " + playerFilePath + "</color>");

			if (DebugLoadDebugSite)
			{
				LoadUrl(debugURL);
				IsActivityLoaded = true;
				EventActivityLoaded(this);
			}
			else
			{
				LoadUrl(playerFilePath);
			}
		}

		public void LoadActivity(ActivitySetVO activitySet, ViewMode viewMode = ViewMode.Standard)
		{
			// Cleared so the waiting coroutines started below hold until the page sends
			// contentLoaded for this activity.
			IsActivityLoaded = false;
			// Only the first activity of the set is loaded, so the set needs at least one.
			var activity = activitySet.Activities[0];

			// Interaction is switched off while the data is being ensured; both callbacks switch
			// it back on with the current HUD heights.
			SetInteraction(false, 100, 0);
			// The first callback, which takes an argument, navigates elsewhere depending on view
			// mode and user role and logs an error; the second loads the activity into the page.
			RCFProxy.instance.EnsureActivityDataIsPresent(
				activity,
				null,
				(e) =>
				{
					SetInteraction(true, hudHeightBottom, hudHeightTop);

					if (viewMode != ViewMode.Standard)
					{
						SubscriptionProxy.instance.SetActiveSubscription(SubscriptionProxy.instance.GetCurrentStudentSubscription(), (action) =>
						{
							Student.Model.StudentModuleProxy.instance.LaunchUnits(CourseProxy.instance.FindUnitForLesson(NotificationProxy.instance.currentLesson), false);
						});
					}
					else if (UserProxy.instance.IsTeacher && !UserProxy.instance.IsTeacherAsStudent)
					{
						ViewControllerProxy.instance.GetViewController().ChangeLocation<Teacher.View.Dashboard.ViewLessonPlans>(null, true);
					}
					else if (UserProxy.instance.IsStudentBook)
					{
						ViewControllerProxy.instance.GetViewController().GetComponent<UView.ViewController>().ChangeLocation<Teacher.View.Dashboard.ViewLessonPlansStudent>(null, true);
					}
					else
					{
						Student.Model.StudentModuleProxy.instance.LaunchIsland(activitySet, false);
					}
					Debug.LogError("Couldn't change activity data!");
				},
				() =>
				{
					SetInteraction(true, hudHeightBottom, hudHeightTop);
					Debug.Log("<color=yellow>LOAD " + activity.activityID + "</color>");

					// The page gets the manifest path with manifest.json replaced by actcss.json,
					// and the activity's CSS paths are written under that name in the cache rcf
					// folder before the page call.
					var actcssPath = _manifestPath.Replace("manifest.json", "actcss.json");
					FileSystemProxy.instance.WriteAllText(GetManifestDestinationPath("actcss.json"), activity.cssPaths);

                    CallJavascript("loadActivity", activity.activityID, activity.localRootPath, activity.html, activity.json, actcssPath);

					// A locked open-gradable set disables its Done button and then, once the
					// activity has loaded, disables the activity itself.
					if (activity.gradableType == ActivityVO.GradableType.OpenGradable)
					{
						var currentActivitySmallHud = FindFirstObjectByType<RCFActivitySetController>();
						if (StudentProgressProxy.instance.IsActivityLocked(activitySet))
						{
							currentActivitySmallHud.Data.CurrentHud.SetInteractable(RCFUIType.Done, false);
							StartCoroutine(DisableActivityOG());
						}
					}

					// Open-gradable activities in non-standard view modes get the teacher-scored
					// answers: StudentReview sets the activity mode with them, and Reattempt shows
					// them as previous answers.
					if (activity.gradableType == ActivityVO.GradableType.OpenGradable && viewMode != ViewMode.Standard)
					{
						if (viewMode == ViewMode.StudentReview)
						{
							StartCoroutine(SetActivityMode(NotificationProxy.instance.currentNotification.teacherScoreVO.Answers.ToString()));
						}
						else if (viewMode == ViewMode.Reattempt)
						{
							StartCoroutine(ShowPreviousAnswers(NotificationProxy.instance.currentNotification.teacherScoreVO.Answers.ToString()));
						}
					}
				},
				BackendRequest.FailureResponse.Block
			);
		}

		/// <summary>
		/// Returns CacheDataPath/rcf/file, e.g. rcf/actcss.json under the cache folder.
		/// </summary>
		public static string GetManifestDestinationPath(string file)
		{
			return Path.Combine(Path.Combine(ApplicationProxy.instance.CacheDataPath, "rcf"), file);
		}

		public void UnloadActivity()
		{
			UnloadUrl();
		}

		public void DisableActivity()
		{
			CallJavascript("disableActivity");
		}

		/// <summary>
		/// Polls at the end of every frame until IsActivityLoaded, so it can be started before the
		/// page reports contentLoaded; SetAnswers, ShowPreviousAnswers and SetActivityMode wait the
		/// same way.
		/// </summary>
		public IEnumerator DisableActivityOG()
		{
			while (!IsActivityLoaded) yield return new WaitForEndOfFrame();
			CallJavascript("disableActivityOG");
		}


		public void EnableActivity()
		{
			CallJavascript("enableActivity");
		}

		public void PauseActivity()
		{
			CallJavascript("pauseContent");
		}

		public void ResumeActivity()
		{
			CallJavascript("resumeContent");
		}

		public void ShowAnswers()
		{
			CallJavascript("showAnswers");
		}

		public void GetReadyState()
		{
			CallJavascript("getReadyState");
		}

		public void ShowUserAnswers()
		{
			CallJavascript("showUserAnswers");
		}

		public void PlayItem(string item)
		{
			CallJavascript("playItem", item);
		}

		public void CheckAnswersItemBased(string itemId)
		{
			CallJavascript("checkAnswersItemBased", itemId);
		}

		public void CheckAnswers()
		{
			CallJavascript("checkAnswers");
		}

		public void NextAnswer()
		{
			CallJavascript("nextAnswer");
		}

		public void ResetAnswers()
		{
			CallJavascript("resetAnswers");
		}

		public void TryAgain()
		{
			CallJavascript("tryAgain");
		}

		public void GetResults()
		{
			CallJavascript("getResults");
		}

		public IEnumerator SetAnswers(string answerJson)
		{
			while (!IsActivityLoaded) yield return new WaitForEndOfFrame();
			CallJavascript("setAnswers", answerJson);
		}

		public IEnumerator ShowPreviousAnswers(string answerJson)
		{
			while (!IsActivityLoaded) yield return new WaitForEndOfFrame();
			CallJavascript("showPreviousAnswers", answerJson);
		}

		public void GetPointsAvailable()
		{
			CallJavascript("getPointsAvailable");
		}

		/// <summary>
		/// This item overload calls a different page function from the version without arguments.
		/// </summary>
		public void GetPointsAvailable(string itemId)
		{
			CallJavascript("getItemPointsAvailable", itemId);
		}

		public void GetNextAnswerButtonIsAvailable()
		{
			CallJavascript("getNextAnswerButtonIsAvailable");
		}

		public IEnumerator SetActivityMode(string userAnswerJson)
		{
			while (!IsActivityLoaded) yield return new WaitForEndOfFrame();
			CallJavascript("setActivityMode", userAnswerJson);
		}

		/// <summary>
		/// Only the two story modes reach the page; any other mode returns without a call.
		/// </summary>
		public void SetStoryType(ActivitySetVO.ActivityMode mode)
		{
			var storyMode = "reading";

			switch (mode)
			{
				case ActivitySetVO.ActivityMode.StoryReading:
					storyMode = "reading";
					break;

				case ActivitySetVO.ActivityMode.StoryComprehension:
					storyMode = "comprehension";
					break;

				default:
					return;
			}

			CallJavascript("setStoryMode", storyMode);
		}

		public void SubscribeToGameEvents()
		{
			CallJavascript("subscribeToGameEvents");
		}

		/// <summary>
		/// Writes the library CSS JSON to the cache before calling main. main receives a
		/// libcss.json path derived from the manifest path, along with the values stored by Init
		/// and LoadURL.
		/// </summary>
		protected override void OnLoaded()
		{
			base.OnLoaded();
			Debug.Log("Calling main: " + _manifestPath + " " + _cdnPath + " " + activityMinWidth + " " + platform + " " + version + " " + RCFContent.CodecType);
			RCFLibrary library = CourseProxy.instance.CurrentCourse.GetLibrary(version);
			var actcssPath = _manifestPath.Replace("manifest.json", "libcss.json");
			FileSystemProxy.instance.WriteAllText(GetManifestDestinationPath("libcss.json"), library.cssJson);
            CallJavascript("main", _manifestPath, _cdnPath, activityMinWidth, platform, version, RCFContent.CodecType, library.rootPath, actcssPath);
		}

		protected override void HandleMessage(string json)
		{
			// A null message is ignored entirely.
			if (json != null)
			{
				var message = new BrowserMessage(json);
				// The three loading messages are handled here and not forwarded; contentLoaded is
				// what sets IsActivityLoaded and releases the waiting coroutines.
				if (message.Valid && message.Name == "startingRcfLibrary")
				{
					Debug.Log("[RCFLoader] RCF Library has started loading");
					return;
				}
				if (message.Valid && message.Name == "rcfLibraryLoaded")
				{
					Debug.Log("[RCFLoader] RCF Library has finished loading");
					EventLibraryLoaded(this);
					return;
				}
				if (message.Valid && message.Name == "contentLoaded")
				{
					Debug.LogFormat("[RCFLoader] Message: {0}", json);
					IsActivityLoaded = true;
					EventActivityLoaded(this);
					return;
				}

				// Every other message is logged with its response URL-unescaped, but only valid
				// ones are passed to EventMessage subscribers.
				Debug.LogFormat("[RCFLoader] Message: {0}, {1}", message.Name, message.Response == null ? "<NULL>" : Uri.UnescapeDataString(message.Response.ToString()));

				if (EventMessage != null && message.Valid)
				{
					EventMessage(this, message);
				}
			}
		}
	}
}
