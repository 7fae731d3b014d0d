/*
 * Plays a character voice clip when triggered. The clip is either a keyed clip or a random one
 * from a CharacterAudioGroup, and an optional latch lets it play only once. Its radius, its active
 * flag and its X/Z position, fixed in Start, are exposed for the code that decides when to call
 * Trigger.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TORLAVAN.Content;
using TORLAVAN.Model;

namespace TORLAVAN.Islands
{
	public class AudioTrigger : MonoBehaviour
	{
		[Header("Settings")]
		[SerializeField] 
		private CharacterAudioGroup _audioGroup;
		[SerializeField] 
		private string _audioKey;
		[SerializeField] 
		private bool _playOnce;
		[SerializeField]
		private float _radius;

		private bool _played = false;
		public float audioRadius { get { return _radius; } }
		public bool active { get; set; }
		public Vector2 position { get; private set; }

		protected void Start()
		{
			position = new Vector2(transform.position.x, transform.position.z);
		}
		public void Trigger(TORLAVAN.UMA.UMACharacterController character)
		{
			if (_played) return;
			// The latch is set before the clip plays, so a play-once trigger sounds only on its
			// first call.
			if (_playOnce) _played = true;
			// The group is pointed at the current student's guide on every call, before any clip
			// is fetched.
			_audioGroup.SetCharacterGuide(StudentProxy.instance.guide);
			if (!string.IsNullOrEmpty(_audioKey))
			{
				character.PlaySound(_audioGroup.GetAudioClip(_audioKey));
			}
			else
			{
				character.PlaySound(_audioGroup.GetRandom());
			}
		}
		protected void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(0f, 0.0f, 1f, 0.5f);
			Gizmos.DrawSphere(transform.position, _radius);
		}
	}
}
