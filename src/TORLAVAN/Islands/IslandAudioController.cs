/*
 * Plays island audio around the player: Start caches every AudioArea and AudioTrigger in the scene
 * and sets the generic voice group's guide. Each call to Step then starts the background music
 * once, passes the player's ground-plane position to all areas, and fires triggers the player has
 * just entered. StopAll stops the areas and fades the music. Step and StopAll read the arrays that
 * Start fills, so they must not run before Start.
 */
using UnityEngine;

using TORLAVAN.Model;

namespace TORLAVAN.Islands
{
	public class IslandAudioController : MonoBehaviour
	{
		private const float kTalkInterval = 30f;

		[Header("Settings")]
		[SerializeField]
		private Content.CharacterAudioGroup _audioVOGeneric;

		[Header("Scene Components")]
		[SerializeField]
		private PlayerController _player;

		#region State

		private AudioArea[]		_audioAreas;
		private AudioTrigger[]	_audioTriggers;

		private bool _backgroundPlaying;

		#endregion State

		#region MonoBehaviours

		protected void Start()
		{
			_audioAreas = FindObjectsByType<AudioArea>(FindObjectsSortMode.None);
			_audioTriggers = FindObjectsByType<AudioTrigger>(FindObjectsSortMode.None);
			_backgroundPlaying = false;

			// config
			if (_audioVOGeneric != null)
			{
				// The bare catch handles any exception, including a missing StudentProxy instance,
				// and falls back to a fixed guide.
				try
				{
					CharacterGuide viaGuide = StudentProxy.instance.guide;
					_audioVOGeneric.SetCharacterGuide(viaGuide);
				}
				catch
				{
					Debug.LogWarning("No StudentProxy found, using default guide");
					_audioVOGeneric.SetCharacterGuide(CharacterGuide.Jet);
				}
			}
		}

		#endregion MonoBehaviours

		public void StopAll()
		{
			int i = 0;
			int n = _audioAreas.Length;
			for (; i < n; ++i) _audioAreas[i].Stop();

			MusicProxy.instance.Stop(0.2f);
		}

		public void Step()
		{
			Vector3 pos = _player.transform.position;

			// Only x and z are used, so trigger distances ignore height.
			Vector2 playerPos = new Vector2(pos.x, pos.z);

			// Audio Background
			if (!_backgroundPlaying)
			{
				try
				{
					MusicProxy.instance.Play("island", "Music", -1f, 0f, true, -1f);
				}
				catch
				{
					Debug.LogWarning("Unable to start island music");
				}
				// The flag is set even when Play throws, so a failed music start is not retried
				// every frame.
				_backgroundPlaying = true;
			}

			// Audio Areas
			for (int i = 0; i < _audioAreas.Length; ++i)
			{
				_audioAreas[i].UpdatePosition(playerPos);
			}

			// Audio Triggers
			for (int i = 0; i < _audioTriggers.Length; ++i)
			{
				AudioTrigger audioTrigger = _audioTriggers[i];
				float dist = Vector2.Distance(audioTrigger.position, playerPos);

				bool wasActive = audioTrigger.active;
				// A trigger fires only when it goes from inactive to active. With radius 5,
				// distances 6 then 4 fire once, and staying inside fires nothing more. Leaving
				// resets the trigger, so the next entry fires again. The test is strict, so a
				// distance of exactly 5 counts as outside.
				audioTrigger.active = dist < audioTrigger.audioRadius;
				if (audioTrigger.active && !wasActive)
				{
					audioTrigger.Trigger(_player.controller);
				}
			}
		}
	}
}
