/*
 * Drives a progress slider from an item count and, when a lock marker is assigned, places that
 * marker along the bar's width at the pass threshold.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDProgress : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        [SerializeField] RectTransform lockPosition = default;

        private float target;
        private float threshold;
        private RectTransform trans;

        public void UpdateProgress(float count, float target, float threshold)
        {
            // The divisor is the given target plus one, so count 2 of target 3 gives 2 / 4 = 0.5;
            // the stored field keeps this raised value.
            target = target + 1;
            this.target = target;
            this.threshold = threshold;
            slider.normalizedValue = count / target;


            if (lockPosition != null)
            {
                if (trans == null)
                    trans = transform as RectTransform;

                Vector2 pos = lockPosition.anchoredPosition;

                // threshold is used as a 0..1 fraction of this object's width, so 0.6 on a
                // 500-wide rect puts the marker at x = 300.
                pos.x = trans.rect.width * threshold;
                lockPosition.anchoredPosition = pos;
            }
        }

        public void Restart()
        {
            UpdateProgress(0, target, threshold);
        }

        public void Clear()
        {

        }
    }
}
