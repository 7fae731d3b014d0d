/*
 * Plays looping music through two audio sources routed to the music mixer group, crossfading by
 * fading the active source out while the other fades in from silence. Play alternates between the
 * sources, Stop fades both out before stopping them, and StopSafe stops at once. Fades use DOTween
 * with SetUpdate(true), so they run independent of Time.timeScale.
 */
using System;
using DG.Tweening;
using TORLAVAN.Content;
using UnityEngine;
using UnityEngine.Audio;

namespace TORLAVAN.Model
{
	public class MusicProxy : AbstractProxy
	{
		public static MusicProxy instance => GetOrCreateProxy<MusicProxy>();
		private AudioSource _musicSource1;
		private AudioSource _musicSource2;
		private AudioSource _activeMusicSource;
		private float _defaultFadeTime = 2.0f;


		public AudioClip currentMusicLoop { get; private set; }
		public AudioSource currentMusicSource => _activeMusicSource;
		public bool IsStingPlaying { get; private set; }
		public bool IsMusicPlaying { get; private set; }

		/// <summary>
		/// Must run before any Play: it creates both looping sources and makes the first one
		/// active.
		/// </summary>
		protected void Awake()
		{
			_musicSource1 = AudioProxy.instance.GetAudioSource();
			_musicSource2 = AudioProxy.instance.GetAudioSource();
			_musicSource1.outputAudioMixerGroup = AudioProxy.instance.musicGroup;
			_musicSource2.outputAudioMixerGroup = AudioProxy.instance.musicGroup;
			_musicSource1.loop = true;
			_musicSource2.loop = true;
			_activeMusicSource = _musicSource1;
		}

		/// <summary>
		/// Stops both sources at once with no fade; does nothing when no clip is current.
		/// </summary>
		public void StopSafe()
		{
			if (currentMusicLoop == null || _activeMusicSource == null) return;

			currentMusicLoop = null;
			IsStingPlaying = false;
			IsMusicPlaying = false;
			CancelInvoke("HandleStingComplete");
			HandleMusicStop();
		}

		public void Stop(float fadeTime = -1f)
		{
			if (currentMusicLoop == null || _activeMusicSource == null) return;

			fadeTime = (fadeTime < 0f) ? _defaultFadeTime : fadeTime;

			currentMusicLoop = null;
			IsStingPlaying = false;
			IsMusicPlaying = false;
			CancelInvoke("HandleStingComplete");
			DOTween.Kill(_musicSource1);
			DOTween.Kill(_musicSource2);
			// Both sources fade to zero over the fade time (2 seconds for any negative value), and
			// only the second source's tween stops playback when it completes.
			_musicSource1.DOFade(0.0f, fadeTime).SetEase(Ease.Linear).SetUpdate(true);
			_musicSource2.DOFade(0.0f, fadeTime).SetEase(Ease.Linear).SetUpdate(true).OnComplete(HandleMusicStop);
		}

		private void HandleMusicStop()
		{
			_activeMusicSource = null;
			_musicSource1.Stop();
			_musicSource2.Stop();
		}

		/// <summary>
		/// Looks up the clip by key and group; an exception from the lookup or from playback is
		/// logged, not thrown.
		/// </summary>
		public void Play(string key, string group, float fadeTime = -1f, float timeOffset = 0f, bool fadeUp = true, float targetVolume = -1f)
		{
			print("key: " + key + " and group : " + group);
			try
			{
				AudioClip clip = AudioProxy.instance.GetAudioClip(key, group);
				Play(clip, fadeTime, timeOffset, fadeUp, targetVolume);
			}catch (Exception e)
			{
				Debug.LogError("Exception playing audio: " + e);
			}
		}

		public void Play(AudioClip clip, float fadeTime = -1f, float timeOffset = 0f, bool fadeUp = true, float targetVolume = -1f)
		{
			try
			{

				// Asking for the clip already current does nothing, so repeated calls do not
				// restart it.
				if (currentMusicLoop == clip) return;

				IsStingPlaying = false;
				IsMusicPlaying = true;
				CancelInvoke("HandleStingComplete");
				// Killing these tweens also cancels a running Stop fade, whose completion would
				// otherwise stop the newly started clip.
				DOTween.Kill(_musicSource1);
				DOTween.Kill(_musicSource2);

				fadeTime = (fadeTime < 0f) ? _defaultFadeTime : fadeTime;

				if (_activeMusicSource != null)
				{
					_activeMusicSource.DOFade(0.0f, fadeTime).SetEase(Ease.Linear).SetUpdate(true);
				}

				currentMusicLoop = clip;
				// Picks the source that is not active: none or the second gives the first, the
				// first gives the second, so the old clip fades out on one while the new one
				// starts on the other.
				_activeMusicSource = _activeMusicSource == null || _activeMusicSource == _musicSource2 ? _musicSource1 : _musicSource2;
				_activeMusicSource.loop = true;
				_activeMusicSource.clip = currentMusicLoop;
				_activeMusicSource.volume = 0.0f;
				// The new clip starts silent at timeOffset seconds.
				_activeMusicSource.time = timeOffset;
				_activeMusicSource.Play();

				// A targetVolume of -1 fades to MusicVolume. At music volume 0.1 or below there is no
				// fade: the volume is set to the target, or to 1 for -1, as the music group's mixer
				// already applies MusicVolume.
				if (fadeUp && AudioProxy.instance.MusicVolume > 0.1)
				{
					_activeMusicSource.DOFade((targetVolume == -1f ? AudioProxy.instance.MusicVolume : targetVolume), fadeTime).SetEase(Ease.Linear).SetUpdate(true);
				} else
				{
					_activeMusicSource.volume = (targetVolume == -1f ? 1f : targetVolume);
				}
			}catch (Exception e)
			{
				Debug.LogError("Exception playing audio: " + e);
			}
			
		}

	}
}
