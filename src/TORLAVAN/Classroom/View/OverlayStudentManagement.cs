/*
 * Shows the rewards overlay, which holds several screen elements, one visible at a time, switched
 * by navigation buttons. While the overlay is shown it blocks RCF input and adds its camera to the
 * UnityOverlay object, and that camera is removed again when the view is destroyed. Closing
 * submits rewards. When the submitted event arrives, a one-second spinner sets IsSubmitting, and
 * both closing and destruction wait for the spinner to finish.
 */
using Analytics;
using TORLAVAN.Classroom.View.Components;
using TORLAVAN.RCF;
using TORLAVAN.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View
{
	public class OverlayStudentManagement : AbstractTORLAVANView
	{

		/// <summary>
		/// True only while the ShowSpinner coroutine runs. WaitAndDestroy and the close button both
		/// defer while it is set.
		/// </summary>
		public bool IsSubmitting { get; private set; }

		[Serializable]
		private struct NavigationButton
		{
			public Button Button;
			public OverlayScreenElement Element;
			public Image Toggle;
		}
		[SerializeField]
		NavigationButton[] buttons;

		[SerializeField]
		Button closeButton;

		[SerializeField]
		Camera managementCam;

		[SerializeField]
		GameObject spinner;

		/// <summary>
		/// Set by the close button so that the end of the spinner closes the overlay.
		/// </summary>
		private bool closeOnSubmit;

		/// <summary>
		/// Index into buttons of the visible element. Data passed to OnShowStart must be a boxed
		/// int within that range.
		/// </summary>
		private int activeView;

		private RCFInputBlocker RCFInputBlocker { get; set; }

		protected override void OnCreate()
		{
			base.OnCreate();
			AnalyticsTrackerProxy.instance.RegisterScreenView("Rewards");

			foreach (NavigationButton navBtn in buttons)
			{
				navBtn.Element.View = this;
				navBtn.Element.OnCreate();
			}
			closeButton.onClick.AddListener(OnCloseButtonPressed);
			activeView = 0;
			HighlightActiveButton();

			RCFLoader rcfLoader = FindFirstObjectByType<RCFLoader>();
			RCFInputBlocker = new RCFInputBlocker(rcfLoader, this);
			GameObject unityOverlay = GameObject.Find("UnityOverlay");
			if (unityOverlay != null)
			{
				UnityOverlay overlay = unityOverlay.GetComponent<UnityOverlay>();
				if (overlay != null)
				{
					overlay.AddCamera(managementCam);
				}
			}

			spinner.SetActive(false);
		}

		protected override void OnShowStart(object data = null)
		{
			base.OnShowStart(data);
			foreach (NavigationButton navBtn in buttons)
			{
				navBtn.Element.gameObject.SetActive(false);
			}

			if(data != null) {
				activeView = (int) data;
				HighlightActiveButton();
			}

			buttons[activeView].Element.gameObject.SetActive(true);
			buttons[activeView].Element.OnBecameActive();
			RCFInputBlocker.BlockInput();
			TeacherRewardProxy.instance.studentRewardsSubmittedEvent += OnStudentRewardsSubmittedEvent;

			// Once rollcall is done, the overlay jumps to the first ScreenRewards element, or to
			// index 0 if there is none. Index 0 is a no-op when it is already active.
			if(TeacherRewardProxy.instance.RollcallDone) {
				int rewardsView = 0;
				for(int i = 0;i < buttons.Length; i++) {
					if(buttons[i].Element is ScreenRewards) {
						rewardsView = i;
						break;
					}
				}
				OnSwitchViewButtonPressed(rewardsView);
			}
		}

		protected override void OnHideStart()
		{
			base.OnHideStart();
			AnalyticsTrackerProxy.instance.CloseOverlayScreen("Rewards");
		}

		protected override void OnViewUpdate()
		{
			base.OnViewUpdate();
			if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
			{
				CloseOverlay(this);
			}
		}

		protected override void OnHideComplete()
		{
			base.OnHideComplete();
			buttons[activeView].Element.OnBecameInactive();
			RCFInputBlocker.UnblockInput();
			TeacherRewardProxy.instance.studentRewardsSubmittedEvent -= OnStudentRewardsSubmittedEvent;
		}

		/// <summary>
		/// Destruction waits at least one frame, then keeps waiting until no submission spinner is
		/// running.
		/// </summary>
		public override void DestroyView()
		{
			StartCoroutine(WaitAndDestroy());
		}

		private IEnumerator WaitAndDestroy()
		{
			yield return null;
			while (IsSubmitting)
			{
				yield return null;
			}
			base.DestroyView();

			GameObject unityOverlay = GameObject.Find("UnityOverlay");
			if (unityOverlay)
			{
				UnityOverlay overlay = unityOverlay.GetComponent<UnityOverlay>();
				if (overlay)
				{
					overlay.RemoveCamera(managementCam);
				}
			}

			RCFInputBlocker.Dispose();
		}

		public void OnSwitchViewButtonPressed(int viewId)
		{
			if (viewId == activeView)
			{
				return;
			}

			OverlayScreenElement prevView = buttons[activeView].Element;
			prevView.OnBecameInactive();
			prevView.gameObject.SetActive(false);

			// Leaving the register screen marks rollcall as done.
			if (prevView is ScreenRegister)
			{
				TeacherRewardProxy.instance.SetRollcallDone();
			}

			activeView = viewId;
			OverlayScreenElement nextView = buttons[activeView].Element;
			nextView.gameObject.SetActive(true);
			nextView.OnBecameActive();

			HighlightActiveButton();
		}

		private void OnCloseButtonPressed()
		{
			TeacherRewardProxy.instance.SubmitRewardsAndPunishments();

			closeOnSubmit = true;

			// If the submitted event fires during the submit call, ShowSpinner has already run up
			// to its first yield, so IsSubmitting is true and closing waits for the spinner.
			if (!IsSubmitting) {
				CloseOverlay(this);
			}
		}

		private void HighlightActiveButton()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Toggle.gameObject.SetActive(i == activeView);
			}
		}

		private void OnStudentRewardsSubmittedEvent()
		{
			// Starting the coroutine by name lets StopCoroutine restart it, so repeated
			// submissions reset the one-second spinner.
			StopCoroutine("ShowSpinner");
			StartCoroutine("ShowSpinner");
		}

		private IEnumerator ShowSpinner()
		{
			IsSubmitting = true;
			spinner.SetActive(true);
			// Polls once per frame until one second of level time has passed, then hides the
			// spinner.
			float now = Time.timeSinceLevelLoad;
			float then = now + 1f;
			while (now < then)
			{
				now = Time.timeSinceLevelLoad;
				yield return null;
			}
			spinner.SetActive(false);
			IsSubmitting = false;

			if (closeOnSubmit)
			{
				CloseOverlay(this);
			}
		}
	}
}
