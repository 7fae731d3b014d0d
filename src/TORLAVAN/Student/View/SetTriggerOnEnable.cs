/*
 * Fires an animator trigger on a UMA character each time this object is enabled, once the
 * character has loaded and a further timeout in unscaled seconds has passed.
 */
using System.Collections;
using TORLAVAN.UMA;
using UnityEngine;

namespace TORLAVAN.Student.View
{
	public class SetTriggerOnEnable : MonoBehaviour
	{
		[SerializeField]
		private UMACharacterController characterController;

		[SerializeField]
		private string trigger = "Wave";

		[SerializeField]
		private float timeout;

		private void OnEnable()
		{
			StartCoroutine("WaitAndTrigger");
		}

		IEnumerator WaitAndTrigger()
		{
			while(!characterController.HasCharacterLoaded)
				yield return null;

			yield return new WaitForSecondsRealtime(timeout);
			characterController.animator.SetTrigger(trigger);
		}

		private void OnDisable()
		{
			StopCoroutine("WaitAndTrigger");
			// Clears the trigger, so one that was set but not yet consumed does not fire later.
			characterController.animator.ResetTrigger(trigger);
		}
	}
}
