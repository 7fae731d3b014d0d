/*
 * Plays a set of gate animations once, the first time a collider carrying a PlayerController
 * enters this trigger.
 */
using UnityEngine;

namespace TORLAVAN.Islands
{
	public class GateActivation : MonoBehaviour {

		public Animation[] animations;

		private bool _IsTriggered;

		// Use this for initialization
		public void Awake () {
			// Null entries are skipped; autoplay is turned off so nothing plays before the
			// trigger.
			_IsTriggered = false;
			for (int i = 0, n = animations.Length; i < n; i++)
			{
				var animation = animations[i];
				if (animation == null) continue;
				animation.playAutomatically = false;
				animation.Stop();
			}
		}

		public void OnTriggerEnter(Collider other)
		{
			if (_IsTriggered || other.GetComponent<PlayerController>() == null) return;
			
			for (int i = 0, n = animations.Length; i < n; i++)
			{
				var animation = animations[i];
				if(animation != null)
				{
					animation.Play();
				}
			}
			// Set after playing, so later entries are ignored by the guard above.
			_IsTriggered = true;
		}
	}
}
