/*
 * Plays a looping clip whose volume depends on how far a given point is from this object on the
 * horizontal plane. Start sets up the AudioSource silent and non-spatial, and records the object's
 * X/Z position. Callers then pass positions to UpdatePosition, which sets the volume and starts or
 * stops playback. Start must run before UpdatePosition or Stop.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using UMA;

namespace TORLAVAN.Islands
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioArea : MonoBehaviour
	{
		[Header("Settings")]
		[SerializeField][FormerlySerializedAs("audioClip")] 
		private AudioClip _audioClip;
		[SerializeField][FormerlySerializedAs("audioRadius")]
		private float _audioRadius = 5;
		[SerializeField][FormerlySerializedAs("audioFadeRadius")]
		private float _audioFadeRadius = 10;

		private AudioSource _audioSource;
		private Vector2 _position;

		protected void Start()
		{
			_audioSource = GetComponent<AudioSource>();
			_audioSource.clip = _audioClip;
			_audioSource.loop = true;
			_audioSource.volume = 0.0f;
			// Fully 2D, so the only distance falloff is the one that UpdatePosition computes.
			_audioSource.spatialBlend = 0.0f;
			_audioSource.reverbZoneMix = 0.0f;

			_position = new Vector2(transform.position.x, transform.position.z);
		}


		protected void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(1f, 0.0f, 0.0f, 0.5f);
			Gizmos.DrawSphere(transform.position, _audioRadius);

			Gizmos.color = new Color(1f, 0.0f, 0.0f, 0.2f);
			Gizmos.DrawSphere(transform.position, _audioFadeRadius);
		}

		public void Stop()
		{
			_audioSource.Stop();
		}
		public void UpdatePosition(Vector2 pos)
		{
			float dist = Vector2.Distance(_position, pos);
			// The distance is mapped between the two radii by UtilsMath.GetScalarBetween, then
			// inverted and clamped to 0..1, so a higher scalar gives a lower volume.
			dist = UtilsMath.GetScalarBetween(dist, _audioRadius, _audioFadeRadius);
			dist = Mathf.Clamp(1 - dist, 0, 1);

			_audioSource.volume = dist;

			// Playback stops only at exactly zero volume and starts at any positive volume; in
			// every other case only the volume changes.
			if (_audioSource.isPlaying && dist == 0f)
			{
				_audioSource.Stop();
				return;
			}

			if (!_audioSource.isPlaying && dist > 0f)
			{
				_audioSource.Play();
				return;
			}
		}
	}
}
