/*
 * Runs the login screen as a set of sub-screens (OIDC redirect, role selection, main login, key
 * validation and key activation) and uses ChangeActiveScreen to enable one of them and disable the
 * rest. OnCreate wires the buttons and component callbacks. OnShowStart then picks the first
 * sub-screen from the incoming LoginScreenData. Each Show* method replaces the goBack action, so
 * the shared back button and every component's OnBackPressed follow the current sub-screen. The
 * view also swaps between two sets of fullscreen and quit buttons, refreshing them when the
 * resolution changes. DestroyView closes the login overlays and detaches the back and resolution
 * handlers.
 */
using System;
using System.Collections.Generic;
using Analytics;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using TORLAVAN.OIDC.View;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.UMA;
using TORLAVAN.View;
using Product_Student;
using UnityEngine;
using UnityEngine.UI;
using UView;

namespace TORLAVAN.Student.View
{
    public class ViewLogin : AbstractTORLAVANView
    {
        [SerializeField] private Button forgottenUsernameBtn;
        [SerializeField] private Button forgottenPasswordBtn;
        [SerializeField] private Button backButton;
        [SerializeField] private Text headerText;

        [SerializeField] private MainLoginComponent mainLoginComponent;
        [SerializeField] private RoleSelectionComponent roleSelectionComponent;
        [SerializeField] private OIDCLoginComponent _OIDCRedirectComponent;
        [SerializeField] private KeyValidationComponent keyValidationComponent;
        [SerializeField] private KeyActivationComponent keyActivationComponent;
        [SerializeField] private Button enterFullscreenButton;
        [SerializeField] private Button exitFullscreenButton;

        [SerializeField] private Button newEnterFullscreenButton;
        [SerializeField] private Button newExitFullscreenButton;
        [SerializeField] private Button newQuitButton;

        [SerializeField] private Button quitAppButton;
        [SerializeField] private Text versionNumber;

        /// <summary>
        /// Back action for the current sub-screen, replaced by each Show* method; when it is null,
        /// GoBack does nothing because it uses ?.Invoke.
        /// </summary>
        private Action goBack;
        /// <summary>
        /// Filled once in OnCreate; ChangeActiveScreen, OnShowStart and DestroyView all walk this
        /// list, so a sub-screen missing from it is never toggled, shown or destroyed with the
        /// others.
        /// </summary>
        private List<BaseLoginComponent> screenComponents = new List<BaseLoginComponent>();

        /// <summary>
        /// Static, so the value outlives this view instance; Login stores it, and ShowLoginScreen
        /// either reads it back as a prefill or clears it.
        /// </summary>
        private static string lastUsername;

        /// <summary>
        /// True while the newer button set (newEnter, newExit, newQuit) is in use; only
        /// SetNewFullScreenButtons sets it, and UpdateFullscreenButtons reads it to pick which pair
        /// to show.
        /// </summary>
        private bool isNewEnterFullScreenButtonEnabled;

        protected override void OnCreate()
        {
            base.OnCreate();
            quitAppButton.onClick.AddListener(OnQuitApp);
            newQuitButton.onClick.AddListener(OnQuitApp);
            forgottenUsernameBtn.onClick.AddListener(() =>
            {
                Application.OpenURL(EndpointProxy.RECOVER_USERNAME);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Recover User Name", -1, null);
            });
            forgottenPasswordBtn.onClick.AddListener(() =>
            {
                Application.OpenURL(EndpointProxy.FORGOT_PASSWORD);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Recover Password", -1, null);
            });
            enterFullscreenButton.onClick.AddListener(OnEnterFullscreenButtonClick);
            newEnterFullscreenButton.onClick.AddListener(OnEnterFullscreenButtonClick);
            exitFullscreenButton.onClick.AddListener(OnExitFullscreenButtonClick);
            newExitFullscreenButton.onClick.AddListener(OnExitFullscreenButtonClick);
            // Sets the initial button state; later changes come from the clicks and from
            // EventResolutionChanged.
            UpdateFullscreenButtons();
            DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;

            versionNumber.text = "Version " + ApplicationInfo.VersionCode;
            _OIDCRedirectComponent.ShowVersionNumber("Version " + ApplicationInfo.VersionCode);

            headerText.text = LocalisationController.instance.GetString("viewLoginWelcome");
            // A successful main login stores the username and moves on to ViewAppLoad, a valid key
            // opens the activation sub-screen, and a successful activation closes this view.
            mainLoginComponent.LoginAction = Login;
            mainLoginComponent.OnBackPressed += GoBack;
            keyValidationComponent.KeyIsValidAction = ShowKeyActivationScreen;
            keyValidationComponent.OnBackPressed += GoBack;
            keyActivationComponent.OnBackPressed += GoBack;
            keyActivationComponent.SuccessAction = OnSuccessAction;
            backButton.onClick.AddListener(GoBack);

            // The order of this list is the order in which components are enabled or disabled,
            // shown and destroyed.
            screenComponents.AddRange(new BaseLoginComponent[]
            {
                mainLoginComponent,
                roleSelectionComponent,
                keyValidationComponent,
                keyActivationComponent,
                _OIDCRedirectComponent
            });
        }

        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);
            UMAProxy.instance.Load();
            // The quit button is hidden on Android and iOS. On non-mobile platforms
            // SetNewFullScreenButtons can later change its visibility again.
            quitAppButton.gameObject.SetActive(Application.platform != RuntimePlatform.Android &&
                                               Application.platform != RuntimePlatform.IPhonePlayer);

            bool isKeyActivation = false;
            var loginScreenData = data as LoginScreenData;

            // The key flow is chosen only when the data is a LoginScreenData that does not ask for
            // the OIDC page and does have IsKeyActivation set; null or any other data falls
            // through to the OIDC redirect screen.
            if (loginScreenData != null && !loginScreenData.RedirectToOIDCLoginPage && loginScreenData.IsKeyActivation)
            {
                isKeyActivation = true;
                ShowKeyValidationScreen();
            }

            // Every component receives the same data, after the key validation screen may already
            // have been enabled above.
            foreach (var screenComponent in screenComponents) screenComponent.OnShowStart(data);
            Debug.Log("isKeyActivation = [" + isKeyActivation + "]");
            if (!isKeyActivation)
            {
                ShowOIDCRedirectScreen();
            }
        }

        public override void DestroyView()
        {
            // Closes overlays this view may have opened before the base teardown runs.
            this.CloseOverlay<OverlayOIDCLogin>();
            this.CloseOverlay<OverlayOpaqueLoaderView>();
            base.DestroyView();
            backButton.onClick.RemoveAllListeners();
            forgottenUsernameBtn.onClick.RemoveAllListeners();
            forgottenPasswordBtn.onClick.RemoveAllListeners();
            quitAppButton.onClick.RemoveAllListeners();
            mainLoginComponent.OnBackPressed -= GoBack;
            keyValidationComponent.OnBackPressed -= GoBack;
            keyActivationComponent.OnBackPressed -= GoBack;
            DisplayProxy.instance.EventResolutionChanged -= OnResolutionChange;
            backButton.onClick.RemoveAllListeners();
            foreach (var screenComponent in screenComponents) screenComponent.DestroyView();
        }

        private void OnSuccessAction()
        {
            // Called by the activation component on success; it closes this view itself as an
            // overlay.
            CloseOverlay(this);
        }

        private void Login(string username)
        {
            // Kept so that ShowLoginScreen(…, true) can prefill this name later.
            lastUsername = username;
            OpenOverlay<OverlayTransition>(TransitionVO.To<ViewAppLoad>(0.75f, false, false, true, TransitionVO.TransitionType.IrisIn));
        }

        private void OnResolutionChange(DisplayProxy sender)
        {
            UpdateFullscreenButtons();
        }

        private void UpdateFullscreenButtons()
        {
            // All four buttons are hidden first, so at most one is visible afterwards and none on
            // mobile. For example, on a windowed desktop with the new set enabled, only
            // newEnterFullscreenButton ends up active.
            enterFullscreenButton.gameObject.SetActive(false);
            exitFullscreenButton.gameObject.SetActive(false);
            newEnterFullscreenButton.gameObject.SetActive(false);
            newExitFullscreenButton.gameObject.SetActive(false);

            if (Application.isMobilePlatform)
            {
                return;
            }

            if (DisplayProxy.instance.VideoSettings.fullscreen)
            {
                if (isNewEnterFullScreenButtonEnabled)
                {
                    newExitFullscreenButton.gameObject.SetActive(true);
                }
                else
                {
                    exitFullscreenButton.gameObject.SetActive(true);
                }
            }
            else
            {
                if (isNewEnterFullScreenButtonEnabled)
                {
                    newEnterFullscreenButton.gameObject.SetActive(true);
                }
                else
                {
                    enterFullscreenButton.gameObject.SetActive(true);
                }
            }
        }

        private void OnEnterFullscreenButtonClick()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("EnterFullscreenButton", -1, null);
            DisplayProxy.instance.EnterFullscreen();
            // The buttons are refreshed straight after the switch rather than waiting for a
            // resolution event.
            UpdateFullscreenButtons();
        }

        private void OnExitFullscreenButtonClick()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("ExitFullscreenButton", -1, null);
            DisplayProxy.instance.ExitFullscreen();
            UpdateFullscreenButtons();
        }

        private void OnQuitApp()
        {
            OpenOverlay<OverlayQuitConfirmWithCanvas>();
        }

        /// <summary>
        /// Enables the given component and calls Disable(true) on every other one; a component that
        /// is not in screenComponents leaves them all disabled.
        /// </summary>
        public void ChangeActiveScreen(BaseLoginComponent baseLogin)
        {
            foreach (var screenComponent in screenComponents)
            {
                if (screenComponent != baseLogin)
                {
                    screenComponent.Disable(true);
                }
                else
                {
                    screenComponent.Enable();
                }
            }
        }

        public void ShowLoginScreen(bool isStudent, bool useLastUsername)
        {
            var who = isStudent ? "(Student)" : "(Teacher)";
            AnalyticsTrackerProxy.instance.RegisterScreenView("Show login screen " + who);

            if (!useLastUsername)
            {
                // Clearing the static here means a later call with useLastUsername true also gets
                // an empty name.
                lastUsername = "";
            }
            ChangeActiveScreen(mainLoginComponent);
            mainLoginComponent.Configure(isStudent, useLastUsername ? lastUsername : "");
            backButton.gameObject.SetActive(true);

            // Back from the login form returns to role selection.
            goBack = ShowRoleSelectionScreen;
        }

        public void ShowRoleSelectionScreen()
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Show Role Selection");
            ChangeActiveScreen(roleSelectionComponent);
            backButton.gameObject.SetActive(false);
            SetNewFullScreenButtons(false);
            // No back action here, and the back button is hidden.
            goBack = null;
        }

        private void ShowOIDCRedirectScreen()
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Show OIDCRedirectScreen");
            ChangeActiveScreen(_OIDCRedirectComponent);
            backButton.gameObject.SetActive(false);
            SetNewFullScreenButtons(false);
            goBack = null;
        }

        /// <summary>
        /// True switches to the new quit and fullscreen buttons and hides the old ones; false does
        /// the reverse. The closing UpdateFullscreenButtons then leaves only the one enter or exit
        /// button that matches the flag and the fullscreen state. On mobile nothing changes,
        /// including the flag.
        /// </summary>
        private void SetNewFullScreenButtons(bool stats)
        {
            if (Application.isMobilePlatform)
            {
                return;
            }

            newEnterFullscreenButton.gameObject.SetActive(stats);
            newExitFullscreenButton.gameObject.SetActive(stats);
            newQuitButton.gameObject.SetActive(stats);

            quitAppButton.gameObject.SetActive(!stats);
            enterFullscreenButton.gameObject.SetActive(!stats);
            exitFullscreenButton.gameObject.SetActive(!stats);

            isNewEnterFullScreenButtonEnabled = stats;

            UpdateFullscreenButtons();
        }

        public void ShowKeyValidationScreen()
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Activate Activation Code");
            ChangeActiveScreen(keyValidationComponent);
            backButton.gameObject.SetActive(true);
            SetNewFullScreenButtons(true);
            // Back from key validation does not change the sub-screen; it only resets
            // KeyActivationProxy.instance.finishedValue to false.
            goBack = () => { KeyActivationProxy.instance.finishedValue = false; };
        }

        public void ShowKeyActivationScreen(string key, JObject keyInfo)
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Confirm Activation Code");
            ChangeActiveScreen(keyActivationComponent);
            keyActivationComponent.Configure(key, keyInfo);
            backButton.gameObject.SetActive(true);
            SetNewFullScreenButtons(true);
            // Back from activation returns to key validation.
            goBack = ShowKeyValidationScreen;
        }

        public void GoBack()
        {
            goBack?.Invoke();
        }
    }
}
