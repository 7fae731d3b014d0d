/*
 * Binds the music and effects sliders to AudioProxy's volumes while the panel is enabled.
 * OnDisable saves the settings, removes the listeners and sends analytics only for volumes the
 * user moved.
 */
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
	/// <summary>
	/// Audio settings visible to Student
	/// </summary>
	public class AudioSettings : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField]
		private Slider musicSlider;
		[SerializeField]
		private Slider sfxSlider;

		private bool hasMusticVolumeChanged;
		private bool hasEffectsVolumeChanged;

		protected void OnEnable()
		{
			// Slider values are set before the listeners are added, so loading the current volumes
			// does not count as a change.
			musicSlider.value = AudioProxy.instance.MusicVolume;
			sfxSlider.value = AudioProxy.instance.SFXVolume;

			musicSlider.onValueChanged.AddListener(ChangeMusic);
			sfxSlider.onValueChanged.AddListener(ChangeEffects);
			// The change flags are reset on each enable, so analytics covers only one open and
			// close of the panel.
			hasMusticVolumeChanged = false;
			hasEffectsVolumeChanged = false;
		}

		protected void OnDisable()
		{
			UserProxy.instance.userAudioVO.SaveMusicSettings();
			musicSlider.onValueChanged.RemoveListener(ChangeMusic);
			sfxSlider.onValueChanged.RemoveListener(ChangeEffects);

			if(hasMusticVolumeChanged)
			{
				// The volume is reported as an integer percentage, truncated; e.g. 0.756 becomes
				// 75.
				Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Music Volume", (int)(AudioProxy.instance.MusicVolume * 100));
			}
			if (hasEffectsVolumeChanged)
			{
				Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Effects Volume", (int)(AudioProxy.instance.SFXVolume * 100));
			}

		}

		private void ChangeMusic(float value)
		{
			hasMusticVolumeChanged = true;
			AudioProxy.instance.MusicVolume = value;
		}

		private void ChangeEffects(float value)
		{
			hasEffectsVolumeChanged = true;
			AudioProxy.instance.SFXVolume = value;
		}
	}
}
