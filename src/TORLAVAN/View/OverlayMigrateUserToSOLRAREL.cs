/*
 * A popup that invites the user to move to SOLRAREL. Cancel just closes it, while the "here"
 * button closes it and opens a website chosen by the user's role. It has no transitions: show and
 * hide complete immediately, and the screen view is tracked on show and closed on hide.
 */
using Analytics;using TORLAVAN.Model;using UnityEngine;using UnityEngine.UI;
namespace TORLAVAN.View
{
    public class OverlayMigrateUserToSOLRAREL : AbstractTORLAVANView
    {
        [SerializeField]
        private Button cancelButton;
        [SerializeField]
        private Button hereButton;

        protected override void OnCreate()
        {
        }

        protected override void OnShowStart(object data)
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Migrate to SOLRAREL popup");

            cancelButton.onClick.AddListener(CancelButtonClicked);
            hereButton.onClick.AddListener(HereButtonClicked);

            OnShowComplete();
        }

        protected override void OnHideStart()
        {
            OnHideComplete();
            // The analytics screen is closed after the hide has already been completed.
            AnalyticsTrackerProxy.instance.CloseOverlayScreen("Migrate to SOLRAREL popup");
        }

        private void CancelButtonClicked()
        {
            Close();
        }

        private void HereButtonClicked()
        {
            // The overlay closes first; teachers then get INDEX_TORLAVAN and everyone else
            // SOLRAREL_ROOT.
            Close();

            // Go Site
            Application.OpenURL(UserProxy.instance.IsTeacher ? EndpointProxy.INDEX_TORLAVAN : EndpointProxy.SOLRAREL_ROOT);
        }

        public void Close()
        {
            CloseOverlay(this);
        }
    }
}
