/*
 * Purchase prompt that shows an item's icon and cost and plays its intro. It reports the player's
 * choice through PopupResultEvent: true for confirm, false for cancel. A click does not close the
 * popup; the listener must call Hide, which plays the outro and then destroys the object.
 */
namespace TORLAVAN.Student.View.Components
{
    using System;
    using System.Collections;
    using TORLAVAN.Content;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;
    using UnityEngine.UI;

    public class ConfirmPurchasePopup : MonoBehaviour, IAvatarPopup
    {
        public event Action<bool> PopupResultEvent = delegate { };

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Button confirmButton        = default;
        [SerializeField]
        private Button cancelButton         = default;
        [SerializeField]
        private Image itemIcon              = default;
        [SerializeField]
        private Text makePointsField        = default;
        [SerializeField]
        private ScreenAnimator screenAnimator = default;
        #endregion

        #region Private Variables
        private AvatarItemAsset ItemAsset { get; set; }
        #endregion

        #region Public Functions
        public void Setup(AvatarItemAsset itemAsset, Sprite itemSprite, int cost)
        {
            itemIcon.sprite = itemSprite;

            // n0 formats the cost with group separators and no decimals, so 1500 becomes 1,500
            // under an English culture.
            makePointsField.text = cost.ToString("n0") + "?";

            // Listeners are added on each call and nothing here removes them; Hide destroys the
            // whole object instead.
            confirmButton.onClick.AddListener(OnConfirmButtonClicked);
            cancelButton.onClick.AddListener(OnCancelButtonClicked);

            // Activation comes first, so the intro can play and Hide can later start its coroutine
            // on an active object.
            gameObject.SetActive(true);
            screenAnimator.PlayIntro(0f);
        }
        #endregion

        #region Private Functions
        private void OnCancelButtonClicked()
        {
            PopupResultEvent(false);
        }

        private void OnConfirmButtonClicked()
        {
            PopupResultEvent(true);
        }
        #endregion

        #region MonoBehaviour
        #endregion

        #region IAvatarPopup
        public void Hide()
        {
            StartCoroutine(HideImpl());
        }

        private IEnumerator HideImpl()
        {
            yield return screenAnimator.PlayOutro(0f);
            Destroy(gameObject);
        }
        #endregion
    }
}
