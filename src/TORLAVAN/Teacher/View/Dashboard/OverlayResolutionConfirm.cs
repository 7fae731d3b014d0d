/*
 * Asks the user to keep a just-applied display mode, showing the current resolution and fullscreen
 * state. Unless Confirm is pressed within ten seconds, it applies the previous VideoSettings
 * handed in as show data and closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class OverlayResolutionConfirm : OverlayPopup
	{
		[SerializeField]
		private Button _buttonConfirm;
		[SerializeField]
		private Button _buttonRevert;
		[SerializeField]
		private Text _textMessage;
		[SerializeField]
		private Text _currentResolution;
		[SerializeField]
		private Text _fullScreen;

		private TORLAVAN.Model.Services.VideoSettings _revertSettings;

		protected override void OnCreate()
		{
			_buttonConfirm.onClick.AddListener(HandleConfirmPressed);
			_buttonRevert.onClick.AddListener(HandleRevertPressed);
		}

		protected override void OnShowStart(object data)
		{
			base.OnShowStart(data);

			Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Resolution Change Confirmation Popup");

			// The show data must be the VideoSettings to restore; any other type leaves this null.
			_revertSettings = data as TORLAVAN.Model.Services.VideoSettings;

			var fullScreenString = TORLAVAN.Model.Services.LocalisationController.instance.GetString("settingsFullscreen");
			var onString = TORLAVAN.Model.Services.LocalisationController.instance.GetString("optionOn");
			var offString = TORLAVAN.Model.Services.LocalisationController.instance.GetString("optionOff");

			_currentResolution.text = TORLAVAN.Model.DisplayProxy.instance.VideoSettings.width.ToString() + "x" + TORLAVAN.Model.DisplayProxy.instance.VideoSettings.height.ToString();
			_fullScreen.text = fullScreenString + " " + ((TORLAVAN.Model.DisplayProxy.instance.VideoSettings.fullscreen) ? onString : offString);

			// Started by name so that OnHideStart can stop it by the same name, which keeps a
			// closed popup from reverting later.
			StartCoroutine("RoutineRevert");
		}

		protected override void OnHideStart ()
		{
			StopCoroutine("RoutineRevert");
			base.OnHideStart();

			Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("Resolution Change Confirmation Popup");
		}

		private IEnumerator RoutineRevert()
		{
			var startTime = Time.time;

			while (Time.time - startTime < 10f)
			{
				// Counts down from 10: an elapsed time of 0.05 s shows 10, and 9.95 s shows 1. The
				// text refreshes every 0.1 s.
				int seconds = 10 - Mathf.FloorToInt(Time.time - startTime);
				_textMessage.text = string.Format(TORLAVAN.Model.Services.LocalisationController.instance.GetString("teacherResolutionConfirmBody"), seconds);

				yield return new WaitForSeconds(0.1f);
			}

			HandleRevertPressed();
		}

		/// <summary>
		/// Confirming only closes; the new settings stay, and hiding stops the revert countdown.
		/// </summary>
		private void HandleConfirmPressed()
		{
			CloseOverlay(this);
		}

		private void HandleRevertPressed()
		{
			TORLAVAN.Model.DisplayProxy.instance.UpdateVideoSettings(_revertSettings);
			CloseOverlay(this);
		}
	}
}
