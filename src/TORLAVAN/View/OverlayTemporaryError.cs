/*
 * A temporary-error popup offering two choices. Retry closes it and reloads the subscription.
 * Cancel closes it and logs the user out. Each choice then calls RemoveKMLI, but only if the web
 * services proxy instance exists; retry passes false and cancel passes true.
 */
using Analytics;using TORLAVAN.Model;using UnityEngine;using UnityEngine.UI;
using TORLAVAN.Model.Data;

namespace TORLAVAN.View
{
    public class OverlayTemporaryError : AbstractTORLAVANView
    {
        [SerializeField]
        private Button retryButton;
        [SerializeField]
        private Button cancelButton;

        protected override void OnCreate()
        {
        }

        protected override void OnShowStart(object data)
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Temporary Error popup");

            retryButton.onClick.AddListener(OnRetryButtonClicked);
            cancelButton.onClick.AddListener(OnCancelButtonClicked);

            OnShowComplete();
        }

        protected override void OnHideStart()
        {
            AnalyticsTrackerProxy.instance.CloseOverlayScreen("Temporary Error popup");
            OnHideComplete();
        }

        /// <summary>
        /// The popup closes before the reload starts.
        /// </summary>
        private void OnRetryButtonClicked()
        {
            Close();
            SubscriptionProxy.instance.Load();

            // Unity object truthiness: this skips the call when the proxy is missing or destroyed.
            if (WebServicesProxy.instance)
            {
                WebServicesProxy.instance.Webservices.RemoveKMLI(false);
            }
        }

        private void OnCancelButtonClicked()
        {
            Close();
            UserProxy.instance.Logout(false, false, false);

            if (WebServicesProxy.instance)
            {
                WebServicesProxy.instance.Webservices.RemoveKMLI(true);
            }
        }

        private void Close()
        {
            CloseOverlay(this);
        }

    }
}
