/*
 * A popup that shows only the item's icon and a confirm button. Pressing it reports a false result
 * and, if the backend is marked offline, sets it back to online. Setup shows the popup with its
 * intro animation. Hide plays the outro and then destroys the popup. The cost and asset passed to
 * Setup are not used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Model.Data;
using TORLAVAN.View;
using TORLAVAN.UMA;
using TORLAVAN.Content;
using System;
using TORLAVAN.Model;

namespace TORLAVAN.Student.View.Components
{
    public class CannotPurchasePopup : MonoBehaviour, IAvatarPopup
    {
        public event Action<bool> PopupResultEvent = (a) => { };

        [Header("Components")]
        [SerializeField]
        private Button confirmButton;
        [SerializeField]
        private Image itemIcon;
        [SerializeField]
        private ScreenAnimator screenAnimator;

        public void Setup(AvatarItemAsset itemAsset, Sprite itemSprite, int cost)
        {
            itemIcon.sprite = itemSprite;

            // Adds a listener on each call, so calling Setup twice would raise the result twice
            // per click.
            confirmButton.onClick.AddListener(OnConfirmButtonClicked);

            gameObject.SetActive(true);
            screenAnimator.PlayIntro();
        }

        public void Hide()
        {
            StartCoroutine(HideImpl());
        }

        private void OnConfirmButtonClicked()
        {
            // Always reports false. In AvatarItemPanel a false result restores the slot's previous
            // item.
            PopupResultEvent(false);
           if (BackendProxy.instance != null)
            {
                if (!BackendProxy.instance.IsOnline)
                    BackendProxy.instance.SetOnline(true);
            }
        }

        private IEnumerator HideImpl()
        {
            // Destroying waits until the outro animation has finished.
            yield return screenAnimator.PlayOutro();

            Destroy(gameObject);
        }
    }
}
