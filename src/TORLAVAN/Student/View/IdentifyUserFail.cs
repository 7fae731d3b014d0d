/*
 * Popup view with a close button that logs the user out, passing true to Logout; the click
 * listener is attached in OnShowStart, each time the view starts showing.
 */
using TORLAVAN;
using TORLAVAN.Model;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    public class IdentifyUserFail : AbstractTORLAVANView
    {
        [SerializeField]
        private Button closePopupButton;

        protected override void OnShowStart(object data)
        {
            closePopupButton.onClick.AddListener(Close);
        }

        private void Close()
        {
            UserProxy.instance.Logout(true);
        }

    }
}
