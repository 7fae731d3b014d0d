/*
 * Every time the object is enabled, it resets the CanvasGroup alpha to zero and fires the
 * animator's fade-in trigger so the content animates back in.
 */
using UnityEngine;
namespace TORLAVAN.Student.View.Components
{
	public class FadeInOnEnable : MonoBehaviour
	{
		[SerializeField] CanvasGroup canvasGroup;
		[SerializeField] Animator animator;
		readonly int FADEIN_HASH = Animator.StringToHash("fadein");

		void OnEnable()
		{
			FadeIn();
		}

		public void FadeIn()
		{
			// Alpha is cleared first so the content starts hidden until the animation raises it.
			canvasGroup.alpha = 0;
			animator.SetTrigger(FADEIN_HASH);
		}
	}
}
