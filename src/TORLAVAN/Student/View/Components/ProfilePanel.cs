/*
 * Tab contents of the profile view, all built on AbstractProfileContent's Setup, Show and Hide.
 * ContentBadges and ContentSettings run their one-time Setup lazily from the first Show, guarded
 * by _isSetup. ContentAvatar runs Setup from Start instead. ContentSettings keeps a
 * supported-resolution list, an index into it and matching label strings, rebuilding them when the
 * fullscreen toggle changes or after settings are applied. It also pushes audio slider values to
 * AudioProxy and saves them on Hide. ContentAvatar previews the student avatar and the two guides,
 * and saves the guide choice when disabled if it changed.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.UMA;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

 #pragma warning disable 649

namespace TORLAVAN.Student.View.Components
{
	#region Contents
	public abstract class AbstractProfileContent : MonoBehaviour
	{
		public abstract void Setup();
		public abstract void Show();
		public abstract void Hide();
	}
	#endregion

	#region Content Badges
	public class BadgeCounter : MonoBehaviour
	{
		/// <summary>
		/// Tag for this counter; Setup does not read it.
		/// </summary>
		public TORLAVAN.Model.Data.Rewards.RewardActivityTags rewardTag;
		[Header("Components")]
		[SerializeField] Text _textCount;
		[SerializeField] Text _textTotal;

		public void Setup()
		{
			// Both fields are set to "0" on every Setup call.
			_textCount.text = "0";
			_textTotal.text = "0";
		}
	}

	/// <summary>
	/// Badge tab: resets the five counters and adds one UnitBadges entry per course unit.
	/// </summary>
	public class ContentBadges : AbstractProfileContent
	{
		[Header("Components")]
		[SerializeField] BadgeCounter _badgeGold;
		[SerializeField] BadgeCounter _badgeSilver;
		[SerializeField] BadgeCounter _badgeBronze;
		[SerializeField] BadgeCounter _badgePractise;
		[SerializeField] BadgeCounter _badgePresentation;
		[SerializeField] RectTransform _containerUnits;

		[Header("Prefabs")]
		[SerializeField] UnitBadges _prefabUnitBadges;

		bool _isSetup;

		public override void Setup()
		{
			_badgeGold.Setup();
			_badgeSilver.Setup();
			_badgeBronze.Setup();
			_badgePractise.Setup();
			_badgePresentation.Setup();

			var course = TORLAVAN.Model.CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse);
			for (int i = 0; i < course.Count; i++)
			{
				var unit = course[i];
				// Each unit gets a fresh prefab instance, parented without keeping world position,
				// and is given its index in the unit list.
				var badge = Instantiate(_prefabUnitBadges);
				badge.transform.SetParent(_containerUnits, false);
				badge.Setup(unit, i);
			}

			_isSetup = true;
		}

		public override void Show()
		{
			// Setup runs only once, so unit entries are not duplicated on later shows.
			if (!_isSetup)
				Setup();
		}

		public override void Hide()
		{
		}
	}
	#endregion

	#region Content Settings
	public class ContentSettings : AbstractProfileContent
	{
		/// <summary>
		/// Rich-text wrapper that colors the localised "native" label.
		/// </summary>
		const string kNativeString = "<color=#00B2D4FF>{0}</color>";
		[Header("Components")]
		[SerializeField] Button _buttonAbout;
		[SerializeField] Button _buttonTerms;
		[SerializeField] Button _buttonResolutionNext;
		[SerializeField] Button _buttonResolutionPrev;
		[SerializeField] Text _textResolution;
		[SerializeField] SlideToggleButton _toggleFullscreen;
		[SerializeField] GameObject _settingsDesktop;
		[SerializeField] GameObject _settingsMobile;
		[SerializeField] VolumeSlider _sliderSFX;
		[SerializeField] VolumeSlider _sliderMusic;
		[SerializeField] Button _buttonApply;
		[SerializeField] Button _buttonUnlinkDesktop;

		/// <summary>
		/// Index into both _resolutions and _resolutionStrings, which are always rebuilt together.
		/// </summary>
		int _resolutionIndex;
		string[] _resolutionStrings;
		Resolution[] _resolutions;
		bool _isSetup;

		public override void Setup()
		{
			// Runs before the desktop panel is activated, so if that panel is inactive here it
			// returns early; Show rebuilds the list again right after Setup.
			UpdateVideoSettings();
			_settingsDesktop.gameObject.SetActive(true);
			_settingsMobile.gameObject.SetActive(false);

			_buttonUnlinkDesktop.onClick.AddListener(HandleUnlinkPressed);

			_buttonResolutionNext.onClick.AddListener(HandleResolutionNext);
			_buttonResolutionPrev.onClick.AddListener(HandleResolutionPrev);
			_buttonApply.onClick.AddListener(HandleApplyVideoSettings);
			_buttonAbout.onClick.AddListener(HandleAboutPressed);
			_buttonTerms.onClick.AddListener(HandleTermsPressed);
			// The listener is attached before isOn is assigned from Screen.fullScreen.
			_toggleFullscreen.onValueChanged.AddListener(OnToggleFullScreenValueChanged);

			_toggleFullscreen.isOn = Screen.fullScreen;
			// Slider values are assigned before their listeners are added, so these initial values
			// are not written back to AudioProxy.
			_sliderSFX.value = TORLAVAN.Model.AudioProxy.instance.SFXVolume;
			_sliderMusic.value = TORLAVAN.Model.AudioProxy.instance.MusicVolume;
			_sliderSFX.onValueChanged.AddListener(HandleSFXVolumeChanged);
			_sliderMusic.onValueChanged.AddListener(HandleMusicVolumeChanged);

			_isSetup = true;
		}

		public override void Show()
		{
			if (!_isSetup)
				Setup();
			// Rebuilt on every show so the list reflects the current screen size and fullscreen
			// state.
			UpdateVideoSettings();
		}

		public override void Hide()
		{
			// Volume changes are applied live through AudioProxy, but they are persisted only when
			// the tab is hidden.
			UserProxy.instance.userAudioVO.SaveMusicSettings();
		}

		void UpdateVideoSettings()
		{
			// Nothing is rebuilt while desktop settings are not active in the hierarchy.
			if (!_settingsDesktop.activeInHierarchy)
				return;

			// If no supported resolution matches the current window size, the selection falls back
			// to the first entry.
			_resolutionIndex = 0;
			_resolutions = TORLAVAN.Model.Services.VideoSettings.GetSupportedResolutions(_toggleFullscreen.isOn);
			_resolutionStrings = new string[_resolutions.Length];
			for (int i = 0, n = _resolutions.Length; i < n; i++)
			{
				var resolution = _resolutions[i];
				if (resolution.width == Screen.currentResolution.width && resolution.height == Screen.currentResolution.height)
				{
					// An entry matching the monitor's current resolution gets the colored label
					// after the rate, for example 1920x1080@60Hz followed by the native text.
					string native = string.Format(kNativeString, TORLAVAN.Model.Services.LocalisationController.instance.GetString("settingsNative"));
					_resolutionStrings[i] = string.Format("{0}x{1}@{3}Hz {2}", resolution.width, resolution.height, native, resolution.refreshRateRatio);
				}
				else {
					_resolutionStrings[i] = string.Format("{0}x{1}@{2}Hz", resolution.width, resolution.height, resolution.refreshRateRatio);
				}
				// The selection follows the window size (Screen.width and Screen.height), not the
				// monitor resolution used for the label.
				if (Screen.width == resolution.width && Screen.height == resolution.height)
					_resolutionIndex = i;
			}

			UpdateResolutionText();
		}

		void UpdateResolutionText()
		{
			_textResolution.text = _resolutionStrings[_resolutionIndex];
			// Prev is enabled only above index 0, and Next only below the last index; with three
			// entries at index 2, Next is disabled.
			_buttonResolutionPrev.interactable = _resolutionIndex > 0;
			_buttonResolutionNext.interactable = _resolutionIndex < _resolutionStrings.Length - 1;
		}

		void HandleAboutPressed()
		{
		}

		void HandleTermsPressed()
		{
		}

		void OnToggleFullScreenValueChanged(bool isOn)
		{
			UpdateVideoSettings();
		}

		void HandleApplyVideoSettings()
		{
			// Only width, height and fullscreen come from this panel; vsync, anti-aliasing and the
			// lower-framerate flag are copied from the current settings.
			var resolution = _resolutions[_resolutionIndex];
			TORLAVAN.Model.Services.VideoSettings current = TORLAVAN.Model.DisplayProxy.instance.VideoSettings;
			var settings = new TORLAVAN.Model.Services.VideoSettings(resolution.width, resolution.height, _toggleFullscreen.isOn, current.vsyncEnabled, current.antiAliasing, current.lowerFramerate);
			TORLAVAN.Model.DisplayProxy.instance.UpdateVideoSettings(settings);
			// The list is rebuilt two frames later rather than at once, so the selected index is
			// recomputed from Screen.width and Screen.height after those frames.
			StartCoroutine(RoutineUpdateSettings());
		}

		IEnumerator RoutineUpdateSettings()
		{
			yield return null;
			yield return null;
			UpdateVideoSettings();
		}

		void HandleResolutionNext()
		{
			// The index is clamped rather than wrapped: Next at the last entry stays there.
			_resolutionIndex = Mathf.Min(_resolutionStrings.Length - 1, _resolutionIndex + 1);
			UpdateResolutionText();
		}

		void HandleResolutionPrev()
		{
			_resolutionIndex = Mathf.Max(0, _resolutionIndex - 1);
			UpdateResolutionText();
		}

		void HandleSFXVolumeChanged(float value)
		{
			AudioProxy.instance.SFXVolume = value;
		}

		void HandleMusicVolumeChanged(float value)
		{
			AudioProxy.instance.MusicVolume = value;
		}

		void HandleUnlinkPressed()
		{
			// A teacher viewing as a student is sent from the profile overlay to the teacher
			// settings overlay; any other user is logged out with all three flags false.
			if (UserProxy.instance.IsTeacherAsStudent)
			{
                TORLAVAN.Student.Model.StudentModuleProxy.instance.viewController.CloseOverlay<OverlayProfile>();
                TORLAVAN.Student.Model.StudentModuleProxy.instance.viewController.OpenOverlay<OverlayStudentTeacherSettings>(null);
			}
			else
			{
				UserProxy.instance.Logout(false, false, false);
			}
		}
	}
	#endregion

	#region Content Avatar
	/// <summary>
	/// Avatar tab: loads the student's avatar and the two guide previews, and tracks which guide is
	/// selected against the one held when Setup ran.
	/// </summary>
	public class ContentAvatar : AbstractProfileContent
	{
		[Header("Components")]
		[SerializeField] UMACharacterController studentAvatar;
		[SerializeField] UMACharacterController guideAvatarJet;
		[SerializeField] UMACharacterController guideAvatarMaisie;
		[SerializeField] Button buttonAvatarEditing;
		[SerializeField] Toggle buttonJet;
		[SerializeField] Toggle buttonMaisie;
		[SerializeField] Button buttonAnimateGuide;

		[Header("Data")]
		[SerializeField] TORLAVAN.Content.SceneContent _avatarEditorScene;

		readonly int HASH_WAVE = Animator.StringToHash("Wave");
		GameObject activeGuideObject = null;
		/// <summary>
		/// Guide at Setup or at the last save; OnDisable compares selectedGuide against it.
		/// </summary>
		CharacterGuide startGuide;
		CharacterGuide selectedGuide;


		void OnEnable()
		{
			Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("User Profile Avatar");
		}
		private void Start()
		{
			// Unlike the other tabs, Setup runs from Start, and Show does nothing.
			Setup();
		}

		void OnDisable()
		{
			// Saves only if the guide changed since Setup or the last save. The avatar recipe is
			// passed through unchanged.
			if (selectedGuide != startGuide)
			{
				StudentProxy.instance.SaveAvatar(StudentProxy.instance.AvatarRecipe, selectedGuide, false);
				startGuide = selectedGuide;
				Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("User Profile Avatar");
			}
		}

		public override void Setup()
		{
			// Listeners are added on each Setup call, and Setup is called once from Start.
			buttonAvatarEditing.onClick.AddListener(OnEditAvatarButtonPressed);

			studentAvatar.LoadCharacter(StudentProxy.instance.AvatarRecipe);

			startGuide = StudentProxy.instance.guide;
			selectedGuide = startGuide;
			LoadGuidePreviews();
			SetupGuideToggle();
		}

		public override void Show()
		{
		}

		public override void Hide()
		{	
		}

		void LoadGuidePreviews()
		{
			guideAvatarJet.LoadCharacter(UMADefsGuides.GetRecipeForGuide(CharacterGuide.Jet, ItemProxy.instance.CurrentGuideType), true);
			guideAvatarMaisie.LoadCharacter(UMADefsGuides.GetRecipeForGuide(CharacterGuide.Maise, ItemProxy.instance.CurrentGuideType), true);
			// Shows the student's stored guide, which also sets selectedGuide.
			DisplayGuide(StudentProxy.instance.guide);
		}

		void DisplayGuide(CharacterGuide guide)
		{
			// Only the chosen preview stays active; any guide value other than Jet makes the
			// Maisie object the active one.
			guideAvatarMaisie.gameObject.SetActive(guide == CharacterGuide.Maise);
			guideAvatarJet.gameObject.SetActive(guide == CharacterGuide.Jet);
			activeGuideObject = (guide == CharacterGuide.Jet) ? guideAvatarJet.gameObject : guideAvatarMaisie.gameObject;
			// Keeps the choice so that OnDisable can save it if it differs from startGuide.
			selectedGuide = guide;

			//Play Wave.
			activeGuideObject.GetComponentInChildren<Animator>().SetTrigger(HASH_WAVE);
		}

		void SetupGuideToggle()
		{
			// Handlers react only when a toggle turns on, so switching triggers a single
			// DisplayGuide from the newly selected toggle.
			buttonMaisie.onValueChanged.AddListener((isOn) => {
				if (isOn)
					DisplayGuide(CharacterGuide.Maise);
			});
			buttonJet.onValueChanged.AddListener((isOn) => {
				if (isOn)
					DisplayGuide(CharacterGuide.Jet);
			});

			// The listeners are attached before these assignments, and the toggles start matching
			// the stored guide.
			buttonMaisie.isOn = StudentProxy.instance.guide == CharacterGuide.Maise;
			buttonJet.isOn = StudentProxy.instance.guide == CharacterGuide.Jet;
		}

		void OnEditAvatarButtonPressed()
		{
			// Loads the avatar editor scene with the ViewAvatarEditor view in standard loading
			// mode, then opens it through a transition overlay towards ViewLoad with a 0.75 value.
			TORLAVAN.Model.Data.ContentLoadVO vo = new TORLAVAN.Model.Data.ContentLoadVO(_avatarEditorScene, typeof(TORLAVAN.Student.View.ViewAvatarEditor),
				mode:TORLAVAN.Model.Data.LoadingMode.Standard);
			var transition = TORLAVAN.Model.Data.TransitionVO.To<TORLAVAN.Student.View.ViewLoad>(.75f, vo);
			TORLAVAN.Student.Model.StudentModuleProxy.instance.viewController.OpenOverlay<TORLAVAN.Student.View.OverlayTransition>(transition);
		}
	}
	#endregion

	#region Content Stickers
	public class ContentStickers
	{
	}
	#endregion
}
