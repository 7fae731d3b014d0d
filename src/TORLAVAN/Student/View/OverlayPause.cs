/*
 * Pause menu over a running activity, offering resume, restart and, for students only, a return to
 * the island. From creation to destruction it blocks RCF input through an RCFInputBlocker and
 * registers its grandparent's camera with the UnityOverlay object; OnDestroy undoes both. The
 * activity view is looked up when shown, and each button stops that view's timer, acts on it and
 * closes the overlay. Show and hide play animator states, and completion is invoked after a fixed
 * 0.23 s.
 */
using Analytics;
using TORLAVAN.Classroom.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using UView;

namespace TORLAVAN.Student.View
{
	public class OverlayPause : AbstractTORLAVANView
	{
		[Header("Components")]
		[SerializeField] private Button _buttonBack;
		[SerializeField] private Button _buttonPlay;
		[SerializeField] private Button _buttonRestart;
		[SerializeField] private Animator _animator;

		private ActivitySetVO activitySet;
		private AbstractActivityView viewActivity;
		
		private RCFInputBlocker blocker;
		
		protected override void OnCreate()
		{
			RCFLoader rcfLoader = GameObject.FindFirstObjectByType<RCFLoader>();
			blocker = new RCFInputBlocker(rcfLoader, this);
			// Stays blocked until OnDestroy disposes the blocker.
			blocker.BlockInput();
			
			// Hide the back button if the student control bar overlay is present
			if (GameObject.FindFirstObjectByType<OverlayControlbarStudent>() != null)
			{
				// Back is hidden when the student control bar is present, and also below for any
				// user who is not a student.
				_buttonBack.gameObject.SetActive(false);
			}
			
			if (UserProxy.instance.IsStudent)
			{
				_buttonBack.onClick.AddListener(HandleBackButtonPressed); 
			}
			else
			{
				_buttonBack.gameObject.SetActive(false);
			}
			
			_buttonPlay.onClick.AddListener(HandlePauseButtonPressed);
			_buttonRestart.onClick.AddListener(HandleRestartButtonPressed);
			
			// Needs an active object named UnityOverlay at creation, and a Camera under this
			// view's grandparent.
			GameObject.Find("UnityOverlay").GetComponent<UnityOverlay>().AddCamera(transform.parent.parent.GetComponentInChildren<Camera>());
			
			WebviewManager.SetKeyBoardDeactive();
		}

		private void OnDestroy()
		{
			GameObject unityOverlayObject = GameObject.Find("UnityOverlay");
			if (unityOverlayObject)
			{
				UnityOverlay unityOverlay = unityOverlayObject.GetComponent<UnityOverlay>();
				// Guards the lookup, since OnDestroy can run while the scene is being torn down.
				if (unityOverlay != null && transform != null)
				{
					Camera parentCamera = transform.parent.parent.GetComponentInChildren<Camera>();
					unityOverlay.RemoveCamera(parentCamera);
				}
			}

			// Disposing releases the input block taken in OnCreate.
			blocker.Dispose();
		}

		protected override void OnShowStart(object data)
		{
			AnalyticsTrackerProxy.instance.RegisterScreenView("Pause Activity");
			
			activitySet = data as ActivitySetVO;
			// The first AbstractActivityView in the scene is taken; every button handler below
			// calls into it.
			viewActivity = GameObject.FindFirstObjectByType<AbstractActivityView>();
			_animator.Play("Show");
			
			// OnShowComplete is called by name 0.23 s after the Show state starts, whatever the
			// clip's real length.
			Invoke("OnShowComplete", 0.23f);
		}

		protected override void OnHideStart()
		{
			_animator.Play("Hide");
			Invoke("OnHideComplete", 0.23f);
			
			AnalyticsTrackerProxy.instance.CloseOverlayScreen("Pause Activity");
		}

		private void HandleBackButtonPressed()
		{
			viewActivity.StopTime(false);
			StudentModuleProxy.instance.LaunchIsland(activitySet, false);
			CloseOverlay(this);
		}

		private void HandleRestartButtonPressed()
		{
			viewActivity.StopTime(false);
			viewActivity.Restart();
			CloseOverlay(this);
		}

		private void HandlePauseButtonPressed()
		{
			// Resume is the only path that passes a second argument to StopTime before unpausing.
			viewActivity.StopTime(false, true);
			viewActivity.Unpause();
			CloseOverlay(this);
		}
	}
}
