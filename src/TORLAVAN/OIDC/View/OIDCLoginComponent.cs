using System.Collections;
using Analytics;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.OIDC.View
{
    /// <summary>
    /// The login screen of ViewLogin that signs in on the OIDC page: Sign in (or Create account) asks
    /// UserProxy for the page URL and opens it in OverlayOIDCLogin. Errors show inline. A successful
    /// login goes on to ViewAppLoad through ViewLogin's login action, which MainLoginComponent runs.
    /// </summary>
    public class OIDCLoginComponent : BaseLoginComponent
    {
        [SerializeField] private RectTransform mainContainer;
        [SerializeField] private Button buttonSignIn;
        [SerializeField] private Button buttonCreateAccount;
        [SerializeField] private Button buttonErrorText;
        [SerializeField] private Text versionNumber;
        [SerializeField] private LocalisedText errorText;
        [SerializeField] private ContentSizeFitter errorContentSizeFitter;
        [SerializeField] private GameObject errorContainer;

        public override GameObject MainContainer => mainContainer.gameObject;

        public void ShowVersionNumber(string version)
        {
            versionNumber.text = version;
        }

        /// <summary>
        /// Subscriptions made here are removed in DestroyView.
        /// </summary>
        public override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            ErrorText = errorText;
            ErrorContentSizeFitter = errorContentSizeFitter;
            ErrorContainer = errorContainer;
            ErrorButton = buttonErrorText;

            buttonSignIn.onClick.AddListener(HandleSignInPressed);
            buttonCreateAccount.onClick.AddListener(HandleCreateAccountPressed);
            UserProxy.instance.EventLogin += HandleEventLogin;
        }

        public override void DestroyView()
        {
            base.DestroyView();

            buttonSignIn.onClick.RemoveListener(HandleSignInPressed);
            buttonCreateAccount.onClick.RemoveListener(HandleCreateAccountPressed);
            UserProxy.instance.EventLogin -= HandleEventLogin;
        }

        public override void OnEnterPressed()
        {
            HandleSignInPressed();
        }

        void HandleSignInPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("OIDC Sign In");
            OpenOIDCPage(UserProxy.instance.TryOIDCLogin(HandlePageUrl, HandleError));
        }

        void HandleCreateAccountPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("OIDC Create Account");
            OpenOIDCPage(UserProxy.instance.TryCreateAccount(HandlePageUrl, HandleError));
        }

        /// <summary>
        /// The buttons stay locked until the page URL or an error comes back.
        /// </summary>
        void OpenOIDCPage(IEnumerator routine)
        {
            if (locked)
            {
                return;
            }
            HideError();
            SetUILocked(true);
            StartCoroutine(routine);
        }

        void HandlePageUrl(string url)
        {
            SetUILocked(false);
            ViewControllerProxy.instance.GetViewController().OpenOverlay<OverlayOIDCLogin>(url);
        }

        void HandleError(string errorCode)
        {
            SetUILocked(false);
            ShowError(errorCode);
        }

        void HandleEventLogin(bool success, string message, string payload)
        {
            if (!success)
            {
                HandleError(message);
            }
        }

        void SetUILocked(bool locked)
        {
            this.locked = locked;
            buttonSignIn.interactable = !locked;
            buttonCreateAccount.interactable = !locked;
        }
    }
}
