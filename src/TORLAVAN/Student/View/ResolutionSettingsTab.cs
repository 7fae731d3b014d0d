/*
 * Settings tab that lists supported screen resolutions on a fixed pool of toggles, alongside a
 * fullscreen toggle, and applies choices through DisplayProxy. RefreshResolutions fills the
 * toggles on enable. The fullscreen toggle switches the native resolution on, or switches the last
 * windowed one back on. Picking a non-native size while fullscreen first turns fullscreen off,
 * which re-enters through OnFullScreenToggled and applies the size windowed. Analytics for
 * whatever changed are sent when the tab is disabled.
 */
using System.Collections.Generic;
using Analytics;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;
using VideoSettings = TORLAVAN.Model.Services.VideoSettings;

namespace TORLAVAN.Student.View
{
	public class ResolutionSettingsTab : MonoBehaviour
	{
		private const float MAX_WAIT_TIME = 5f;

		[SerializeField]
		private Toggle fullScreenToggle;

		[SerializeField]
		private Toggle[] resolutionToggles;

		private bool hasFullscreenChanged;
		private bool hasResolutionChanged;

		/// <summary>
		/// Resolution to restore when fullscreen is switched off. It is set from the current screen
		/// size on refresh, and from each user pick except the one made by enabling fullscreen.
		/// </summary>
		private ResolutionData lastSelectedResolutionToggle;

		private ResolutionData nativeResolutionToggle;
		
		/// <summary>
		/// Set just before fullscreen selects the native toggle, so that automatic pick does not
		/// overwrite lastSelectedResolutionToggle; it is cleared once a resolution is applied.
		/// </summary>
		private bool isfullscreenjustEnabled;

		protected void OnEnable()
		{
			// Set before the listener is added, so syncing with the screen does not fire
			// OnFullScreenToggled.
			fullScreenToggle.isOn = Screen.fullScreen;
			fullScreenToggle.onValueChanged.AddListener(OnFullScreenToggled);

			RefreshResolutions();

			hasResolutionChanged = false;
			hasFullscreenChanged = false;
		}

		private void OnFullScreenToggled(bool isOn)
		{
			// Each toggle turned off calls OnResolutionToggled with false, which returns at once.
			foreach (var toggle in resolutionToggles)
				toggle.isOn = false;

			if(isOn)
			{
				isfullscreenjustEnabled = true;
				IsOn(nativeResolutionToggle, true);
			}
			else
				IsOn(lastSelectedResolutionToggle ?? nativeResolutionToggle, true);

			hasFullscreenChanged = true;
		}

		protected void OnDisable()
		{
			foreach (var toggle in resolutionToggles)
				toggle.onValueChanged.RemoveAllListeners();

			fullScreenToggle.onValueChanged.RemoveListener(OnFullScreenToggled);

			if(hasResolutionChanged)
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Width", DisplayProxy.instance.VideoSettings.width);
			if(hasResolutionChanged)
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Height", DisplayProxy.instance.VideoSettings.height);
			if(hasResolutionChanged)
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Change", 0, DisplayProxy.instance.VideoSettings.width + "x" + DisplayProxy.instance.VideoSettings.height);
			if(hasFullscreenChanged)
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Fullscreen Mode", DisplayProxy.instance.VideoSettings.fullscreen ? 1 : 0);
			
			hasResolutionChanged = false;
			hasFullscreenChanged = false;
		}

		private void RefreshResolutions()
		{
			var displayResolutions = GetDisplayResolutions();
			var nativeResolution = VideoSettings.GetNativeResolution();

			foreach (var toggle in resolutionToggles)
			{
				toggle.onValueChanged.RemoveAllListeners();
				toggle.gameObject.SetActive(false);
			}

			for (var i = 0; i < displayResolutions.Count; i++)
			{
				var toggle = resolutionToggles[i];
				toggle.gameObject.SetActive(true);

				var resolution = displayResolutions[i];
				var resolutionLabel = new System.Text.StringBuilder(string.Format("{0}x{1}", resolution.width, resolution.height));

				var label = toggle.gameObject.GetComponentInChildren<Text>();

				if (resolution.width == nativeResolution.width && resolution.height == nativeResolution.height)
				{
					resolutionLabel.Append(string.Format("\n{0}", TORLAVAN.Model.Services.LocalisationController.instance.GetString("settingsDefault")));
					nativeResolutionToggle = new ResolutionData(toggle, resolution);

					if (fullScreenToggle.isOn)
						lastSelectedResolutionToggle = new ResolutionData(toggle, resolution);
				}

				label.text = resolutionLabel.ToString();

				var isOn = resolution.width == Screen.width && resolution.height == Screen.height;
				toggle.isOn = isOn;

				if (!fullScreenToggle.isOn && isOn)
					lastSelectedResolutionToggle = new ResolutionData(toggle, resolution);

				// Toggle and resolution are declared inside the loop, so each closure captures its
				// own pair. The listener is added after isOn is set, so the initial state is not
				// applied as a change.
				toggle.onValueChanged.AddListener((bool b) =>
				{
					OnResolutionToggled(toggle, resolution, b);
				});
			}
		}

		private List<Resolution> GetDisplayResolutions()
		{
			var resolutions = VideoSettings.GetSupportedResolutions(fullScreenToggle.isOn);
			var displayResolutions = new List<Resolution>();

			// Keeps only as many resolutions as there are toggles, taken from the tail of the
			// list: 8 toggles and 12 resolutions keep indices 4 to 11.
			var minLength = Mathf.Min(resolutionToggles.Length, resolutions.Length);

			if (minLength < resolutions.Length)
			{
				for (var i = resolutions.Length - minLength; i < resolutions.Length; i++)
					displayResolutions.Add(resolutions[i]);
			}
			else
				displayResolutions.AddRange(resolutions);

			return displayResolutions;
		}

		private void OnResolutionToggled(Toggle toggle, Resolution resolution, bool isOn)
		{
			if (!isOn)
				return;

			if(!isfullscreenjustEnabled)
				lastSelectedResolutionToggle = new ResolutionData(toggle, resolution);

			// Example: native is 1920x1080, fullscreen is on, and the user picks 1280x720. The
			// fullscreen toggle turns off and this method returns. OnFullScreenToggled(false) then
			// re-selects 1280x720, which was just stored as last selected, and this method runs
			// again, applying it windowed.
			if (resolution.height != nativeResolutionToggle.resolution.height ||
				resolution.width != nativeResolutionToggle.resolution.width)
			{
				if (fullScreenToggle.isOn)
				{
					fullScreenToggle.isOn = false;
					return;
				}
			}

			Debug.LogFormat("resolution {0} x {1}", resolution.width, resolution.height);
			var prevSettings = DisplayProxy.instance.VideoSettings;
			// Only size and fullscreen come from this tab; vsync, anti-aliasing and the
			// lower-framerate setting are copied from the current settings.
			var settings = new VideoSettings(resolution.width, resolution.height, fullScreenToggle.isOn, prevSettings.vsyncEnabled, prevSettings.antiAliasing, prevSettings.lowerFramerate);

			UpdateVideoSettings(settings);
			hasResolutionChanged = true;
			
			isfullscreenjustEnabled = false;
		}

		private void UpdateVideoSettings(VideoSettings settings)
		{
			DisplayProxy.instance.UpdateVideoSettings(settings);
		}

		public void IsOn(ResolutionData data, bool isOn)
		{
			data.toggleButton.isOn = isOn;
		}
	}
}
