/*
 * Drives the bar shown over an activity's result, in two modes chosen by the view mode of the
 * scene's RCFActivitySetController. In Reattempt mode the top bar, See points, Back and Close
 * start hidden, and Done and Cancel are wired on each show; otherwise the top bar with See points
 * and Back is used and the reattempt buttons stay hidden. OnCreate must run before OnShowStart,
 * since it fills the controller field that the show step reads. The score text and the answers
 * loaded for See points come from NotificationProxy's current notification, which must be set
 * before the overlay opens.
 */
using Analytics;
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.ActivityResult
{
	public class OverlayActivityResultControlbar : AbstractTORLAVANView
	{
		[SerializeField]
		private GameObject _topBar;

		[SerializeField]
		private Button _backButton;

		[SerializeField]
		private Button _seePointsButton;

		[SerializeField]
		private Button _doneButton;

		[SerializeField]
		private Button _cancelButton;

		[SerializeField]
		private Button _closeButton;

		[SerializeField]
		private Text attemptText;

		private RCFActivitySetController controller;

		ActivitySetVO activitySetVO;

		private void HandleSeePointsButtonClick()
		{
            
            AnalyticsTrackerProxy.instance.RegisterButtonClick("See points", -1,null,false);
            // assessment will call this function, and controller will eventually call the
            // onSeePoints event.
			
			RCFActivitySetController activitySetController = GameObject.FindFirstObjectByType<RCFActivitySetController>();
			// The handler is assigned before the answers coroutine starts, so it is in place when
			// the controller raises onSeePoints.
			activitySetController.onSeePoints = (x) =>
			{
				OpenOverlay<OverlayResults>(x, this);
			};
			StartCoroutine(activitySetController.Data.Loader.SetAnswers(NotificationProxy.instance.currentNotification.teacherScoreVO.Answers.ToString()));
		}

		private void HandleBackButtonClick()
		{
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Back", -1,null,false);
			// The activity is unloaded before its scene, then the view returns to the teacher mark
			// results list built from the full notification list.
			FindFirstObjectByType<RCFActivitySetController>().UnloadActivity();
			SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("SceneActivityRCFSet"));
			ViewControllerProxy.instance.GetViewController().ChangeLocation<TORLAVAN.Student.View.Dashboard.ViewActivityTeacherMarkResults>(NotificationProxy.instance.GetNotificationList());

		}

		private void HandleCloseButtonClick()
		{
			// Reopens the same activity set in StudentReview mode; this serves Cancel in Reattempt
			// mode and Close after Done.
			StudentModuleProxy.instance.LaunchActivity(activitySetVO, typeof(OverlayActivityResultControlbar), ViewMode.StudentReview);
		}

		private void HandleDoneButtonClick()
		{
			_doneButton.gameObject.SetActive(false);
			_cancelButton.gameObject.SetActive(false);
			// Subscribed before GetResults is called, so a completion raised from that call is not
			// missed; Close only becomes visible once results arrive.
			controller.EventComplete += (x, result) =>
			{
				OpenOverlay<OverlayResults>(result);
				_closeButton.gameObject.SetActive(true);
			};
			StartCoroutine(controller.Data.Loader.DisableActivityOG());
			controller.Data.Loader.GetResults();
			NotificationProxy.instance?.currentNotification?.SetIsGraded(false);
			_closeButton.onClick.AddListener(HandleCloseButtonClick);
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Done", -1,null,false);
		}

		protected override void OnShowStart(object data)
		{
			activitySetVO = data as ActivitySetVO;
			if (controller.viewMode == ViewMode.Reattempt)
			{
				// Added on each showing, as OnHideStart removes it.
				_cancelButton.onClick.AddListener(HandleCloseButtonClick);
				if (StudentProgressProxy.instance.IsActivityLocked(activitySetVO))
				{
					_doneButton.interactable = false;
				}
				else
				{
					_doneButton.onClick.AddListener(HandleDoneButtonClick);
				}
			}
			// For example, a teacher score of 7 out of a maximum of 10 shows the localised label
			// followed by ": 7/10".
			attemptText.text = LocalisationController.instance.GetString("Total score for this activity") + ": " + NotificationProxy.instance.currentNotification.teacherScoreVO.TeacherScore + "/" + NotificationProxy.instance.currentNotification.teacherScoreVO.MaxScore;
		}

		protected override void OnCreate()
		{
			controller = FindFirstObjectByType<RCFActivitySetController>();
			// Back and See points listeners are added once here and are not removed by
			// OnHideStart.
			if (controller.viewMode == ViewMode.Reattempt)
			{
				_topBar.SetActive(false);
				_seePointsButton.gameObject.SetActive(false);
				_backButton.gameObject.SetActive(false);
				_closeButton.gameObject.SetActive(false);
			}
			else
			{
				_topBar.SetActive(true);
				_closeButton.gameObject.SetActive(false);
				_doneButton.gameObject.SetActive(false);
				_cancelButton.gameObject.SetActive(false);
				_seePointsButton.onClick.AddListener(HandleSeePointsButtonClick);
				_backButton.onClick.AddListener(HandleBackButtonClick);
			}
		}
		protected override void OnHideStart()
		{
			_doneButton.onClick.RemoveAllListeners();
			_cancelButton.onClick.RemoveAllListeners();
			_closeButton.onClick.RemoveAllListeners();
			base.OnHideStart();
		}

	}
}
