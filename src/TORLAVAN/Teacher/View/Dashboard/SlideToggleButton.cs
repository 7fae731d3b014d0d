/*
 * Toggle drawn as a sliding switch. The knob moves to x = 31 when on and -31 when off, and the
 * background fill goes to 1 or 0. Start applies the state instantly; later changes animate over
 * 0.2 s.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class SlideToggleButton : Toggle
    {
        [SerializeField]
        private Image _imageOnBackground;
        [SerializeField]
        private Image _imageButton;

        protected override void Start()
        {
            base.Start();
            onValueChanged.AddListener(HandleValueChanged);

            // Forcing here shows the initial state without an animation from whatever the prefab
            // held.
            UpdateDisplay(isOn, true);
        }

        private void HandleValueChanged(bool value)
        {
            UpdateDisplay(value);
        }

        private void UpdateDisplay(bool value, bool force = false)
        {
            var pos = _imageButton.rectTransform.anchoredPosition;
            pos.x = (value) ? 31 : -31;

            if (force)
            {
                _imageButton.rectTransform.anchoredPosition = pos;
                _imageOnBackground.fillAmount = (value) ? 1 : 0;
            }
            else
            {
                // Killing first lets rapid toggles retarget the tweens instead of stacking them.
                DOTween.Kill(_imageOnBackground);
                DOTween.To(() =>
                           {
                               return _imageOnBackground.fillAmount;
                           },
                           (x) =>
                           {
                               _imageOnBackground.fillAmount = x;
                           },
                           (value) ? 1 : 0,
                           0.2f).SetEase(Ease.OutQuad);

                DOTween.Kill(_imageButton.rectTransform);
                _imageButton.rectTransform.DOAnchorPos(pos, 0.2f).SetEase(Ease.OutQuad);
            }
        }
    }
}
