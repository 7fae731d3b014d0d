/*
 * Teacher-side loading overlay shown while an activity set starts. On show it makes sure a control
 * bar exists and blocks its toolbar, shows one loading icon in rotation, and subscribes to the
 * RCFActivitySetController's start event. When that event reports the activity set passed in as
 * show data, it polls until ClassLessonProxy has no pending activity load and then closes itself.
 * OnDestroy undoes the toolbar block, the camera registration and the event subscription.
 */
using System.Collections;
using Analytics;
using TORLAVAN.Classroom;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace TORLAVAN.Student.View
{
	public class OverlayLoadActivityTeacher : AbstractTORLAVANView
	{		
		[SerializeField]
		private CanvasScaler canvaScaler;

		[SerializeField]
		private RectTransform background;

		[SerializeField]
		private RawImage image;

		[SerializeField]
		private Camera canvasCamera;

		[SerializeField]
		private GameObject[] icons;

		/// <summary>
		/// Static, so the rotation carries across overlay instances: with three icons it goes from
		/// -1 to 0, 1, 2, then back to 0 on successive shows.
		/// </summary>
		private static int lastIcon = -1;

		private ActivitySetVO activity;
		private RCFActivitySetController controller;

		private OverlayControlbar controlbar;

		protected override void OnCreate()
		{
			base.OnCreate();
			// Registers this overlay's canvas camera with the scene's UnityOverlay; OnDestroy
			// removes it again.
			GameObject.Find("UnityOverlay").GetComponent<UnityOverlay>().AddCamera(canvasCamera);
		}

		protected override void OnShowStart(object data)
		{
			AnalyticsTrackerProxy.instance.RegisterScreenView("Loading Activity (Teacher)");
			base.OnShowStart(data);

			canvasCamera.depth = 80;

			controller = FindFirstObjectByType<RCFActivitySetController>();
			controlbar = FindFirstObjectByType<OverlayControlbar>();

			// If no control bar is open yet, this opens the student or teacher variant according
			// to the user's role, then looks it up again before using it.
			if (controlbar == null)
			{
				if (UserProxy.instance.IsStudent)
				{
					ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayControlbarStudent>();
				}
				else
				{
					ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayControlbar>();
				}
				controlbar = FindFirstObjectByType<OverlayControlbar>();
			}

			controlbar.RegisterBlockToolbar(this);

			activity = data as ActivitySetVO;

			lastIcon = (lastIcon + 1) % icons.Length;

			for (var i = 0; i < icons.Length; i++)
			{
				icons[i].SetActive(i == lastIcon);
			}
			
			controller.EventStarted += OnStarted;
		}
		
		protected override void OnHideStart()
		{
			base.OnHideStart();
			AnalyticsTrackerProxy.instance.CloseOverlayScreen("Loading Activity (Teacher)");
		}

		private void OnStarted(ActivitySetVO activitySet)
		{
			// This is a reference comparison, so only the activity set this overlay was shown for
			// triggers the close. Other starts are ignored, and the subscription stays.
			if (activitySet == activity)
			{
				controller.EventStarted -= OnStarted;
				StartCoroutine("WaitUntilLoadedAndClose");
			}
		}

		private IEnumerator WaitUntilLoadedAndClose()
		{
			while (ClassLessonProxy.instance.PendingActivityLoad)
			{
				yield return null;
			}
			CloseOverlay(this);
		}

		private void OnDestroy()
		{
			Debug.Log("<color=green>" + Time.realtimeSinceStartup + " Loading Screen Hidden</color>");
			controlbar.UnregisterBlockToolbar(this);
			var go = GameObject.Find("UnityOverlay");
			if(go) {
				var overlay = go.GetComponent<UnityOverlay>();
				if(overlay) {
					overlay.RemoveCamera(canvasCamera);
				}
			}
			controller.EventStarted -= OnStarted;
		}
	}
}
