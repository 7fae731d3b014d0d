/*
 * A popup that forces sign-out: its close button logs the user out and opens the opaque loader
 * instead of just closing. Clicking a link in the message text opens that link's ID as a URL.
 */
using TORLAVAN.Model;using TORLAVAN.Model.Services;using UnityEngine;using UnityEngine.EventSystems;using UnityEngine.UI;using TMPro;using DG.Tweening;
using UView;
namespace TORLAVAN.View.GenericView
{
    public class OverlayForceMigratePopup : AbstractTORLAVANView, IPointerClickHandler
    {
        [SerializeField]
        private TMP_Text updatedContentText;
        [SerializeField]
        private Button closePopupButton;
        [SerializeField]
        private Camera UiCamera;

        protected override void OnShowStart(object data)
        {
            closePopupButton.onClick.AddListener(Close);
        }

        private void Close()
        {
            UserProxy.instance.Logout(true, false, false);
            ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayOpaqueLoaderView>();
        }

        #region Point and Click
        public void OnPointerClick(PointerEventData eventData)
        {
            // Hit-tests the current mouse position against the text's links through UiCamera, and
            // returns -1 when no link is hit.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(updatedContentText , Input.mousePosition, UiCamera);

            if (linkIndex >= 0)
            {
                Application.OpenURL(updatedContentText.textInfo.linkInfo[linkIndex].GetLinkID());
            }
        }
        #endregion
    }
}
