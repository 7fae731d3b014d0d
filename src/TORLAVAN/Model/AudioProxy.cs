/*
 * Loads the audio mixers and library groups from Resources in Awake. The first access to the
 * one-shot source, the pool or the group lookup then builds all three. Clips are found by key
 * within a named group and played through one shared one-shot source, optionally after a delay.
 * Callers borrow pooled sources with GetAudioSource and hand them back with ReleaseAudioSource.
 * Volumes are kept in each mixer's MasterVolume parameter in decibels and converted to and from a
 * 0–1 linear scale.
 */
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.Content;
using UnityEngine;
using UnityEngine.Audio;

namespace TORLAVAN.Model
{
	public class AudioProxy : AbstractProxy
	{

		[SerializeField] private int _audioSourceCacheSize = 10;
		[SerializeField] private List<AbstractAudioGroup> _audioGroups = new List<AbstractAudioGroup>();

		public static AudioProxy instance { get { return AbstractProxy.GetOrCreateProxy<AudioProxy>(); } }
		public AudioMixer AmbienceMixer { get; private set; }
		public AudioMixer MasterMixer { get; private set; }
		public AudioMixer MusicMixer { get; private set; }
		public AudioMixer SfxMixer { get; private set; }
		public AudioMixer UiMixer { get; private set; }

		/// <summary>
		/// Each access searches the mixer again and takes the first group matching "Master".
		/// </summary>
		public AudioMixerGroup sfxGroup { get { return SfxMixer.FindMatchingGroups("Master")[0]; } }
		public AudioMixerGroup musicGroup { get { return MusicMixer.FindMatchingGroups("Master")[0]; } }
		public AudioMixerGroup masterGroup { get { return MasterMixer.FindMatchingGroups("Master")[0]; } }

		private AudioSource sourceOneShot;
		private Queue<AudioSource> sourcePool;
		private Dictionary<string, IAudioGroup> audioGroupLookup;

		private AudioSource SourceOneShot
		{
			get
			{
				// Whichever of these three properties is used first triggers Initialise, which
				// builds all of them.
				if (!initialised) { Initialise(); }
				return sourceOneShot;
			}
			set
			{
				sourceOneShot = value;
			}
		}

		private Queue<AudioSource> SourcePool
		{
			get
			{
				if (!initialised) { Initialise(); }
				return sourcePool;
			}
			set
			{
				sourcePool = value;
			}
		}

		private Dictionary<string, IAudioGroup> AudioGroupLookup
		{
			get
			{
				if (!initialised) { Initialise(); }
				return audioGroupLookup;
			}
			set
			{
				audioGroupLookup = value;
			}
		}

		bool initialised = false;

		protected void Awake()
		{
			AmbienceMixer = Resources.Load<AudioMixer>("Ambience");
			MasterMixer = Resources.Load<AudioMixer>("Master");
			MusicMixer = Resources.Load<AudioMixer>("Music");
			SfxMixer = Resources.Load<AudioMixer>("SFX");
			UiMixer = Resources.Load<AudioMixer>("UI");

			// This replaces whatever list was serialized on the component with the five groups
			// loaded here.
			_audioGroups = new List<AbstractAudioGroup>(new AudioLibraryGroup[] {
				Resources.Load<AudioLibraryGroup>("AudioInterface"),
				Resources.Load<AudioLibraryGroup>("AudioMusic"),
				Resources.Load<AudioLibraryGroup>("AudioActivitiesGrammar"),
				Resources.Load<AudioLibraryGroup>("AudioActivities"),
				Resources.Load<AudioLibraryGroup>("AudioIntro"),
			});
		}

		private void Initialise()
		{
			// The flag is set first because the property setters and getters used below would
			// otherwise call Initialise again recursively.
			initialised = true;

			SourceOneShot = CreateAudioSource("AudioSource OneShot");
			SourceOneShot.outputAudioMixerGroup = sfxGroup;
			SourcePool = new Queue<AudioSource>();

			for (int i = 0; i < _audioSourceCacheSize; i++)
			{
				SourcePool.Enqueue(CreateAudioSource("AudioSource (" + i + ")"));
			}

			AudioGroupLookup = new Dictionary<string, IAudioGroup>();

			for (int i = 0; i < _audioGroups.Count; i++)
			{
				AddGroup(_audioGroups[i]);
			}
		}

		public float SFXVolume
		{
			get { return GetVolume(SfxMixer); }
			set
			{
				// Setting the SFX volume also sets the UI mixer, but reading it only consults the
				// SFX mixer.
				SetVolume(SfxMixer, value);
				SetVolume(UiMixer, value);
			}
		}
		public float MusicVolume
		{
			get { return GetVolume(MusicMixer); }
			set { SetVolume(MusicMixer, value); }
		}

		private float GetVolume(AudioMixer audioMixer)
		{
			float value;
			audioMixer.GetFloat("MasterVolume", out value);
			return DBToLinear(value);
		}
		private void SetVolume(AudioMixer audioMixer, float value)
		{
			float dbValue = LinearToDB(value);
			audioMixer.SetFloat("MasterVolume", dbValue);
		}

		public void Play(string key, string groupName = null, float delay = 0f, float volumeScale = 1f)
		{
			// A null groupName finds no group, so both an error and this warning are logged and
			// nothing plays.
			AudioClip clip = GetAudioClip(key, groupName);

			if (clip == null)
			{
				Debug.LogWarningFormat("AudioClip for {0} not found", key);
				return;
			}

			StartCoroutine(RoutinePlay(clip, delay, volumeScale));
		}

		public void Play(AudioClip clip, float delay = 0f, float volumeScale = 1f)
		{
			if (clip == null)
			{
				return;
			}

			StartCoroutine(RoutinePlay(clip, delay, volumeScale));
		}

		private IEnumerator RoutinePlay(AudioClip clip, float delay, float volumeScale)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}
			// Every delayed or immediate clip plays on the same source; PlayOneShot lets the clips
			// overlap.
			SourceOneShot.PlayOneShot(clip, volumeScale);
		}

		public void AddGroup(IAudioGroup group)
		{
			group.Setup();
			// Dictionary.Add throws if two groups share a groupName.
			AudioGroupLookup.Add(group.groupName, group);
		}

		public IAudioGroup GetGroup(string groupName)
		{
			if (groupName != null && AudioGroupLookup.ContainsKey(groupName))
			{
				return AudioGroupLookup[groupName];
			}

			return null;
		}

		public AudioClip GetAudioClip(string key, string groupName = null)
		{
			IAudioGroup group = GetGroup(groupName);

			if (group == null)
			{
				Debug.LogError(string.Format("Audio group not found: {0}", groupName));
				return null;
			}

			return group.GetAudioClip(key);
		}

		public AudioSource GetAudioSource(AudioMixerGroup group = null)
		{
			// When the pool is empty a new source is created. It joins the pool on release, so the
			// pool can grow past _audioSourceCacheSize.
			AudioSource source = SourcePool.Count > 0 ? SourcePool.Dequeue() : CreateAudioSource("AudioSource");
			// The default null overrides the SFX group set at creation, leaving the source with no
			// mixer group.
			source.outputAudioMixerGroup = group;
			source.volume = 1f;
			source.playOnAwake = false;
			source.loop = false;
			return source;
		}

		public void ReleaseAudioSource(AudioSource source, bool waitForComplete = false)
		{
			if (waitForComplete)
			{
				StartCoroutine(WaitForComplete(source));
				return;
			}
			source.Stop();
			source.clip = null;
			SourcePool.Enqueue(source);
		}

		private IEnumerator WaitForComplete(AudioSource source)
		{
			// A looping source ends the wait at once and is stopped immediately; a non-looping one
			// is released after it finishes.
			while (source.isPlaying && !source.loop)
			{
				yield return null;
			}
			ReleaseAudioSource(source, false);
		}

		private AudioSource CreateAudioSource(string name)
		{
			GameObject obj = new GameObject(name);
			obj.transform.SetParent(transform, false);
			var source = obj.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.outputAudioMixerGroup = sfxGroup;
			return source;
		}

		public static float LinearToDB(float linear)
		{
			// Example: linear 0.5 gives 20 × log10(0.5) ≈ -6.02 dB. Zero or negative input gives
			// -144 dB instead of negative infinity.
			return !(linear <= 0f) ? 20f * Mathf.Log10(linear) : -144f;
		}

		public static float DBToLinear(float dB)
		{
			// Example: -6.02 dB gives 10^(-0.301) ≈ 0.5. Anything above 0 dB clamps to 1, and -144
			// dB gives about 6.3e-8.
			return Mathf.Clamp01(Mathf.Pow(10f, dB / 20f));
		}

		protected override void OnApplicationQuit()
		{
			base.OnApplicationQuit();
		}

		public int LastSelectedVolume;
	}
}
