/*
 * Builds an overlay text listing each subscription with updated content, read one by one from
 * SubscriptionProxy, and closes the overlay when its button is pressed.
 */
using TORLAVAN.Model;
using TORLAVAN.View;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace TORLAVAN.Student.View
{
    public class NewContentAvailablePopupView : AbstractTORLAVANView
    {
        #region Fields

        [SerializeField]
        private Text updatedContentText;
        [SerializeField]
        private Button closePopupButton;

        #endregion Fields

        #region Protected Methods

        protected override void OnShowStart(object data)
        {
            string contentText = "The following components have new content available or have been updated. Access them to download the new content or update the existing content you have already downloaded.";
            contentText += "\n\n\n";

            SubscriptionVO updatedSubscription = null;
            // Keeps asking the proxy for the next updated subscription until it returns null.
            while ((updatedSubscription = SubscriptionProxy.instance.GetNextUpdatedSubscription()) != null)
            {
                // Each line reads "- Stage Level Name" from the bundle's first entry; a missing
                // bundle leaves those parts empty.
                contentText += "- " + updatedSubscription.Bundle?.FirstOrDefault()?.Stage + " " + updatedSubscription.Bundle?.FirstOrDefault()?.Level + " " + updatedSubscription.FancyUIName;

                // A newline is added only while more entries remain, so the text ends without a
                // trailing line break.
                if (SubscriptionProxy.instance.HasUpdatedSubscriptions())
                {
                    contentText += "\n";
                }
            }

            updatedContentText.text = contentText;

            closePopupButton.onClick.AddListener(Close);
        }

        #endregion Protected Methods

        #region Private Methods

        private void Close()
        {
            CloseOverlay<NewContentAvailablePopupView>();
        }

        #endregion Private Methods
    }
}
