/*
 * Cost confirmation panel for an avatar item. It pops in by scaling from 0.8 to full size, and
 * shrinks back before deactivating itself. Show and Hide share the transform's DOTween tweens and
 * the IsShowing flag; Setup only resets the flag.
 */
namespace TORLAVAN.Student.View.Components
{
    using DG.Tweening;
    using TORLAVAN.Content;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;
    using UnityEngine.UI;

    public class ConfirmPopup : MonoBehaviour
    {
        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Text _textCost       = default;
        [SerializeField]
        private Button _buttonConfirm = default;
        [SerializeField]
        private Button _buttonDecline = default;
        #endregion

        #region Public Variables
        public Button buttonConfirm => _buttonConfirm;
        public Button buttonDecline => _buttonDecline;
        public AvatarItemAsset item { get; private set; }
        public bool IsShowing       { get; private set; }
        #endregion

        #region Public Functions
        public void Setup()
        {
            IsShowing     = false;
        }

        public void Show(AvatarItemAsset item)
        {
            this.item = item;

            _textCost.text = item.CostFactor.ToString();

            gameObject.SetActive(true);
            // Scale is reset before tweening, so every Show starts from the same 0.8 pop.
            transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

            // Killing without completing drops a running hide tween's OnComplete, so a Show during
            // a hide leaves the object active.
            DOTween.Kill(transform, false);
            transform
                .DOScale(Vector3.one, 0.25f)
                .SetEase(Ease.OutBack);

            IsShowing = true;
        }

        public void Hide()
        {
            // Repeated Hide calls return here instead of restarting the shrink.
            if (IsShowing == false)
            {
                return;
            }

            IsShowing = false;

            DOTween.Kill(transform, false);
            transform
                .DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.25f)
                .SetEase(Ease.InBack)
                .OnComplete(OnHideComplete);
        }
        #endregion

        #region Private MonoBehaviour Functions
        #endregion

        #region Private Functions
        private void OnHideComplete()
        {
            gameObject.SetActive(false);
        }
        #endregion
    }
}
