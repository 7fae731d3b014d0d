/*
 * Runs the teacher settings screen for name ordering, music volume and display resolution.
 * OnCreate registers the settings camera with the overlay, shows build info, wires every button
 * and syncs the UI to the stored settings. Name and volume choices are written to their proxies at
 * once. A resolution is applied only through Apply, which opens a confirm overlay and rebuilds the
 * list once that overlay hides. Change flags gathered during the visit are sent to analytics in
 * DestroyView and then cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.UMA;
using LitJson;
using UView;
using Analytics;


namespace TORLAVAN.Teacher.View.Dashboard
{
	public class ViewSettings : TORLAVAN.View.AbstractTORLAVANView
	{
		/// <summary>
		/// Wraps the localised native label in a rich-text color tag.
		/// </summary>
		const string kNativeString = "<color=#00B2D4FF>{0}</color>";

		[Serializable]
		private class Toggle
		{
			[SerializeField]
			public Button Button = default;
			[SerializeField]
			public Image On = default;
			[SerializeField]
			public Image Off = default;

			public bool IsOn
			{
				get
				{
					return this.On.gameObject.activeSelf;
				}
				set
				{
					this.On.gameObject.SetActive(value);
				}
			}
		}
		[Serializable]
		private class Radio
		{
			[SerializeField]
			public Button Button = default;
			[SerializeField]
			public Image Selected = default;
			[SerializeField]
			public Image SelectedOff = default;
			[SerializeField]
			public Image UnSelected = default;
		}

		[SerializeField] Text versionNumber;
		[SerializeField] Camera settingsCam;

		[Header("View Components")]
		[SerializeField] private GameObject _settingsDesktop = default;

		[Header("Prefabs")]
		[SerializeField] private ComponentTeacherHeader _prefabHeader = default;


		[Header("Students Names Settings")]
		[SerializeField] private Radio BeforeLastName = default;
		[SerializeField] private Radio AfterLastName = default;
		[SerializeField] private Radio FirstNameFirst = default;
		[SerializeField] private Radio LastNameFirst = default;

		[Header("Sound Settings")]
		[SerializeField] private Toggle MusicToggle = default;
		[SerializeField] private Radio MusicLow = default;
		[SerializeField] private Radio MusicMed = default;
		[SerializeField] private Radio MusicHigh = default;

		[Header("Display Settings")]
		[SerializeField] private Toggle FullScreenToggle = default;
		[SerializeField] private Button _buttonApply = default;
		[SerializeField] private Button _buttonResolutionNext = default;
		[SerializeField] private Button _buttonResolutionPrev = default;
		[SerializeField] private Text _textResolution = default;

		/// <summary>
		/// Index into both _resolutions and _resolutionStrings, which always have the same length
		/// and order.
		/// </summary>
		private int _resolutionIndex;
		private string[] _resolutionStrings;
		private Resolution[] _resolutions;
		private AbstractView currentView;
		private ComponentTeacherHeader _teacherBar;
		private RCFInputBlocker RCFInputBlocker { get; set; }
		/// <summary>
		/// Each change flag is set by a user action, reported once in DestroyView and then reset.
		/// </summary>
		private bool hasShowFirstBeforeLastNameChanged;
		private bool hasListFirstNameThenLastNameChanged;
		private bool hasFullscreenChanged;
		private bool hasResolutionChanged;
		private bool hasMusicToggleChanged;

		protected override void OnShowStart(object data = null)
		{
			// The blocker is created in OnCreate, so OnCreate must run before the view is shown.
			// OnHideComplete unblocks it and DestroyView disposes it.
			this.RCFInputBlocker.BlockInput();
			AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Settings");
		}

		protected override void OnCreate()
		{
			// The settings camera is added only when a UnityOverlay object with that component
			// exists; DestroyView removes it under the same checks.
			var unityOverlay = GameObject.Find("UnityOverlay");
			if (unityOverlay) {
				var overlay = unityOverlay.GetComponent<UnityOverlay>();
				if (overlay) {
					overlay.AddCamera(settingsCam);
				}
			}

			var rcfLoader = FindFirstObjectByType<RCFLoader>();
			this.RCFInputBlocker = new RCFInputBlocker(rcfLoader, this);

			var asset = Resources.Load<TextAsset>("Data/buildInfo");
			if( asset != null)
			{
				// Empty lines are dropped, so buildInfo[0] and buildInfo[2] are the first and
				// third non-empty lines. The asset must have at least three of them.
				string[] buildInfo = asset.text.Split(new char[] { '\r', '\n' },StringSplitOptions.RemoveEmptyEntries);
				versionNumber.text = "version: " + buildInfo[0] + "  build: " + buildInfo[2];
			}
			else
			{
				versionNumber.text = "not build by jenkins";
			}
			

			_teacherBar = Instantiate<ComponentTeacherHeader>(_prefabHeader, transform, false);
			_teacherBar.Setup(ComponentTeacherHeader.HeaderType.Settings);
			_teacherBar.EventBack += HandleEventBack;

			_settingsDesktop.gameObject.SetActive(true);

			//Display section delegates
			_buttonResolutionNext.onClick.AddListener(HandleResolutionNext);
			_buttonResolutionPrev.onClick.AddListener(HandleResolutionPrev);
			_buttonApply.onClick.AddListener(HandleApplyVideoSettings);
						
			FullScreenToggle.IsOn = Screen.fullScreen;
			
			FullScreenToggle.Button.onClick.AddListener(()=>
			{				
				// The supported resolution list depends on the full-screen flag, so flipping it
				// rebuilds the list.
				FullScreenToggle.IsOn = !FullScreenToggle.IsOn;
				UpdateVideoSettings();
				hasFullscreenChanged = true;
			});
			UpdateVideoSettings();
			//Names Settings
			BeforeLastName.Button.onClick.AddListener(()=>
			{
				SetShowOrdering(true);
			});
			AfterLastName.Button.onClick.AddListener(()=>
			{
				SetShowOrdering(false);
			});
			FirstNameFirst.Button.onClick.AddListener(()=>
			{
				SetListOrdering(true);
			});
			LastNameFirst.Button.onClick.AddListener(()=>
			{
				SetListOrdering(false);
			});

			//SoundSettings
			MusicToggle.Button.onClick.AddListener(()=>
			{
				// 0 marks the music toggle press; the level buttons pass 3, 7 and 10 on the 0..10
				// scale that UpdateVolume uses.
				UpdateVolume(0);
			});
			MusicLow.Button.onClick.AddListener(() =>
			{
				UpdateVolume(3);
			});
			MusicMed.Button.onClick.AddListener(() =>
			{
				UpdateVolume(7);
			});
			MusicHigh.Button.onClick.AddListener(() =>
			{
				UpdateVolume(10);
			});

			UpdateGeneralSettings();
			// init is true so that a stored volume of 0 or 1 shows as muted instead of being
			// swapped for the remembered level.
			UpdateVolume(Mathf.RoundToInt(AudioProxy.instance.MusicVolume* 10),true);

			FullScreenToggle.IsOn =Screen.fullScreen;
			// The setup calls above raise some of these flags, so they are cleared here and only
			// later user actions count.
			hasShowFirstBeforeLastNameChanged = false;
			hasListFirstNameThenLastNameChanged = false;
			hasFullscreenChanged = false;
			hasResolutionChanged = false;
			hasMusicToggleChanged = false;
		}

		/// <summary>
		/// Takes a volume on a 0..10 scale, updates the toggle and the three level buttons, and
		/// writes value/10 to AudioProxy.MusicVolume. Values 2–3 select Low, 4–7 Medium and 8 or
		/// more High; 0 or 1 counts as muted and selects none.
		/// </summary>
		private void UpdateVolume(int value, bool init=false)
        {

			// A toggle press while muted restores the remembered level. For example, with volume
			// 0.0 and LastSelectedVolume 7, value becomes 7, Medium is selected and the volume
			// becomes 0.7.
			if (Mathf.RoundToInt(AudioProxy.instance.MusicVolume * 10) <= 1 && value == 0 && !init)
				value = AudioProxy.instance.LastSelectedVolume;

            MusicToggle.On.gameObject.SetActive(value>1);
			// When muted, the remembered level shows its SelectedOff image. Pressing the toggle at
			// 0.7 gives value 0, so the Medium SelectedOff image appears and the volume becomes 0.
			MusicLow.SelectedOff.gameObject.SetActive(value <= 1 && AudioProxy.instance.LastSelectedVolume == 3);
			MusicMed.SelectedOff.gameObject.SetActive(value <= 1 && AudioProxy.instance.LastSelectedVolume == 7);
			MusicHigh.SelectedOff.gameObject.SetActive(value <= 1 && AudioProxy.instance.LastSelectedVolume == 10);

			bool bLow = value>=2 && value<=3;
			bool bMed = value>=4 && value<=7;
			bool bHigh = value>=8;

			MusicLow.Selected.gameObject.SetActive(bLow);
			MusicMed.Selected.gameObject.SetActive(bMed);
            MusicHigh.Selected.gameObject.SetActive(bHigh);			

			MusicLow.UnSelected.gameObject.SetActive(!bLow);
			MusicMed.UnSelected.gameObject.SetActive(!bMed);
			MusicHigh.UnSelected.gameObject.SetActive(!bHigh);

			AudioProxy.instance.MusicVolume = (float)value/10f;
			// The remembered level changes only for audible values, so muting keeps it for the
			// next unmute.
			if(value>1)
				AudioProxy.instance.LastSelectedVolume = value;

			hasMusicToggleChanged = true;
		}

		/// <summary>
		/// Stores the choice, refreshes the radio images and saves the settings through
		/// UpdateGeneralSettings.
		/// </summary>
		private void SetShowOrdering(bool FirstNameFirst)
        {
			GeneralSettingsProxy.instance.ShowFirstBeforeLastName = FirstNameFirst;
			UpdateGeneralSettings();
			hasShowFirstBeforeLastNameChanged = true;
		}


		private void SetListOrdering(bool FirstNameFirst)
		{
			GeneralSettingsProxy.instance.ListFirstNameThenLastName = FirstNameFirst;
			UpdateGeneralSettings();
			hasListFirstNameThenLastNameChanged = true;
		}
		
		/// <summary>
		/// Only the UnSelected images are switched, one of each pair. The settings are saved on
		/// every call, including the first call from OnCreate.
		/// </summary>
		private void UpdateGeneralSettings()
        {
			bool showFirst = GeneralSettingsProxy.instance.ShowFirstBeforeLastName;
			bool ListFirst = GeneralSettingsProxy.instance.ListFirstNameThenLastName;

			BeforeLastName.UnSelected.gameObject.SetActive(!showFirst);
			AfterLastName.UnSelected.gameObject.SetActive(showFirst);
			FirstNameFirst.UnSelected.gameObject.SetActive(!ListFirst);
			LastNameFirst.UnSelected.gameObject.SetActive(ListFirst);

			GeneralSettingsProxy.instance.SaveGeneralSettings();
		}

		protected override void OnHideStart()
		{
			// Drops the hide listener in case Apply subscribed it and the confirm overlay has not
			// hidden yet, so a handler never outlives the view.
			_controller.EventHideComplete -= HandleHideComplete;
			UserProxy.instance.userAudioVO.SaveMusicSettings();
			base.OnHideStart();

		}

		protected override void OnHideComplete()
		{
			base.OnHideComplete();
			this.RCFInputBlocker.UnblockInput();
		}


		public override void DestroyView()
		{
			base.DestroyView();

			var unityOverlay = GameObject.Find("UnityOverlay");
			if (unityOverlay) {
				var overlay = unityOverlay.GetComponent<UnityOverlay>();
				if (overlay) {
					overlay.RemoveCamera(settingsCam);
				}
			}

			this.RCFInputBlocker.Dispose();

			if (hasShowFirstBeforeLastNameChanged)
			{
				// Values are read when the view is destroyed, so each event reports the final
				// setting, not every change along the way.
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Show First Before Last Name", AnalyticsTrackerProxy.instance.BoolToInt(GeneralSettingsProxy.instance.ShowFirstBeforeLastName), AnalyticsTrackerProxy.instance.BoolToString(GeneralSettingsProxy.instance.ShowFirstBeforeLastName));
			}
			if (hasListFirstNameThenLastNameChanged)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("List First Name Then Last Name", AnalyticsTrackerProxy.instance.BoolToInt(GeneralSettingsProxy.instance.ListFirstNameThenLastName), AnalyticsTrackerProxy.instance.BoolToString(GeneralSettingsProxy.instance.ListFirstNameThenLastName));
			}
			if(hasResolutionChanged)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Width", DisplayProxy.instance.VideoSettings.width);			
			}
			if (hasResolutionChanged)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Height", DisplayProxy.instance.VideoSettings.height);
			}
			if (hasResolutionChanged)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Resolution Change", 0, DisplayProxy.instance.VideoSettings.width.ToString() + "x" + DisplayProxy.instance.VideoSettings.height.ToString());
			}
			if (hasFullscreenChanged)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Fullscreen Mode", AnalyticsTrackerProxy.instance.BoolToInt(DisplayProxy.instance.VideoSettings.fullscreen), AnalyticsTrackerProxy.instance.BoolToString(DisplayProxy.instance.VideoSettings.fullscreen));			
			}
			if (hasMusicToggleChanged)
			{
				// Volume is reported as a whole percentage, so 0.7 is sent as 70.
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Music Volume", (int)(AudioProxy.instance.MusicVolume * 100));
			}

			hasShowFirstBeforeLastNameChanged = false;
			hasListFirstNameThenLastNameChanged = false;
			hasFullscreenChanged = false;
			hasResolutionChanged = false;
			hasMusicToggleChanged = false;
		}

		/// <summary>
		/// Rebuilds the resolution list for the current full-screen flag and labels the native
		/// resolution. The index is set to the entry that matches the current screen size; when
		/// several entries match the last one wins, and when none match the index stays at 0.
		/// </summary>
		private void UpdateVideoSettings()
		{
			_resolutionIndex = 0;
			Resolution nativeResolution = VideoSettings.GetNativeResolution();
			_resolutions = VideoSettings.GetSupportedResolutions(FullScreenToggle.IsOn);
			_resolutionStrings = new string[_resolutions.Length];

			for (int i = 0; i < _resolutions.Length; i++)
			{
				Resolution resolution = _resolutions[i];
				if (resolution.width == nativeResolution.width && resolution.height == nativeResolution.height)
				{
					var nativeString = string.Format(kNativeString, LocalisationController.instance.GetString("settingsNative"));
					_resolutionStrings[i] = string.Format("{0}x{1} {2}", resolution.width, resolution.height, nativeString);
				}
				else
				{
					_resolutionStrings[i] = string.Format("{0}x{1}", resolution.width, resolution.height);
				}

				if (Screen.width == resolution.width && Screen.height == resolution.height)
				{
					_resolutionIndex = i;
				}
			}
			UpdateResolutionText();
		}

		private void HandleApplyVideoSettings()
		{
			// The display changes at once; the old settings go to the confirm overlay, while
			// vsync, anti-aliasing and the lower-framerate flag are carried over unchanged.
			Resolution resolution = _resolutions[_resolutionIndex];
			Debug.Log("Applying Resolution "+ resolution.width+" : "+ resolution.height+ " @ "+ resolution.refreshRateRatio);
			VideoSettings vsOld = DisplayProxy.instance.VideoSettings;
			VideoSettings vsNew = new VideoSettings(resolution.width, resolution.height, FullScreenToggle.IsOn, vsOld.vsyncEnabled, vsOld.antiAliasing, vsOld.lowerFramerate);
			DisplayProxy.instance.UpdateVideoSettings(vsNew);
			// Subscribed before the overlay opens so that its hide is caught; HandleHideComplete
			// unsubscribes itself on the first hide event.
			_controller.EventHideComplete += HandleHideComplete;
			OpenOverlay<OverlayResolutionConfirm>(vsOld);

			Canvas.ForceUpdateCanvases();
		}

		private void HandleResolutionNext()
		{
			// Clamped to the last entry; the change flag is set even when the index is already at
			// the end.
			_resolutionIndex = Mathf.Min(_resolutionStrings.Length - 1, _resolutionIndex + 1);
			UpdateResolutionText();
			hasResolutionChanged = true;
		}

		private void HandleHideComplete(ViewController sender, Type view, ViewDisplayMode displayMode)
		{
			// Removed first, so the handler runs for a single hide event only.
			_controller.EventHideComplete -= HandleHideComplete;
			if (view == typeof(OverlayResolutionConfirm))
			{
				//Reset settings back to users before they confirmed the display window.
				UpdateVideoSettings();
			}
		}

		private void HandleResolutionPrev()
		{
			_resolutionIndex = Mathf.Max(0, _resolutionIndex - 1);
			UpdateResolutionText();
			hasResolutionChanged = true;
		}

		private void UpdateResolutionText()
		{
			// In full screen the last entry is always shown and both arrows are disabled. The list
			// must not be empty. For example, with five entries and index 4, Prev is enabled and
			// Next is disabled.
			if (FullScreenToggle.IsOn) _resolutionIndex = _resolutionStrings.Length - 1;
			_textResolution.text = _resolutionStrings[_resolutionIndex];

			_buttonResolutionPrev.interactable = !FullScreenToggle.IsOn && _resolutionIndex > 0;
			_buttonResolutionNext.interactable = !FullScreenToggle.IsOn && _resolutionIndex < _resolutionStrings.Length - 1;
		}


		private void HandleSFXVolumeChanged(float value)
		{
			AudioProxy.instance.SFXVolume = value;
		}

		private void HandleMusicVolumeChanged(float value)
		{
			AudioProxy.instance.MusicVolume = value;
		}

		private void HandleEventBack(ComponentTeacherHeader sender)
		{
			// Back closes this view as an overlay, which leads to OnHideStart and OnHideComplete.
			CloseOverlay(this);
		}

		private void HandleUnlinkPressed()
		{
			TORLAVAN.Model.UserProxy.instance.Logout(false,false,false);
		}
	}
}
