/*
 * Exposes a scroll view's content and ScrollRect, and restarts a fade-in by zeroing a
 * CanvasGroup's alpha and firing an animator trigger.
 */
namespace TORLAVAN.Student.View.Components
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ScrollRectController : MonoBehaviour
    {
        #region Exposed Variables
        [SerializeField]
        private RectTransform contentRect       = default;
        [SerializeField]
        private ScrollRect scrollRect           = default;
        [SerializeField]
        private CanvasGroup canvasGroup         = default;
        [SerializeField]
        private Animator animator               = default;
        #endregion

        #region Public Variables
        public RectTransform ContentRect    => contentRect;
        public ScrollRect ScrollRect        => scrollRect;
        #endregion

        #region Private Variables
        /// <summary>
        /// The trigger name is hashed once per instance rather than on every FadeIn.
        /// </summary>
        private readonly int FADEIN_HASH = Animator.StringToHash("fadein");
        #endregion

        #region Public Functions
        public void FadeIn()
        {
            // Alpha is zeroed first, so the content starts invisible whatever alpha it had; what
            // happens next depends on the Animator's controller.
            canvasGroup.alpha = 0;
            animator.SetTrigger(FADEIN_HASH);
        }
        #endregion
    }
}
