/*
 * Shows an error in one of two ErrorUI layouts chosen by ErrorType, with button labels and actions
 * passed through. The UI camera is raised to depth 100 and registered with a UnityOverlay object
 * when one is found, and it is removed again on destroy. Initialise must run before
 * AddExtraCallbackToButton, because it sets the layout that call uses.
 */
using System;
using Analytics;
using TORLAVAN.View;
using UView;
using UnityEngine;


namespace TORLAVAN.Student.View {

    public class ViewError : AbstractTORLAVANView {
        [SerializeField] private ErrorUI errorUiDialog;
        [SerializeField] private ErrorUI errorUiFullscreen;
        [SerializeField] private Camera uiCamera;

        private ErrorUI currentErrorUI;

        /// <summary>
        /// Pairs a button label with the action ErrorUI runs when that button is clicked.
        /// </summary>
        public class ButtonData {
            public string Text;
            public Action OnClickAction;

            public ButtonData(string text, Action onClickAction) {
                Text = text;
                OnClickAction = onClickAction;
            }
        }

        protected override void Update() {
            base.Update();
        }

        protected void OnDestroy() {
            RemoveCamera();
        }

        public void Initialise(ErrorType type, string errorTitleText, string errorText, ButtonData[] buttonActions, ViewController viewController) {
            errorUiDialog.gameObject.SetActive(false);
            errorUiFullscreen.gameObject.SetActive(false);

            // Both layouts are hidden first; Dialogue picks the dialog layout and every other type
            // the fullscreen one.
            currentErrorUI = type == ErrorType.Dialogue ? errorUiDialog : errorUiFullscreen;
            currentErrorUI.Initialise(errorTitleText, errorText, buttonActions, gameObject, viewController, this);
            AnalyticsTrackerProxy.instance.RegisterScreenView("Error Start: " + errorTitleText, errorText);

            // Depth 100 makes this camera render after cameras with lower depth.
            uiCamera.depth = 100;
            AddCameraToOverlayIfAvailable();
        }

        public void AddExtraCallbackToButton(string buttonName, Action action) {
            currentErrorUI.AddExtraCallbackToButton(buttonName, action);
        }

        private void AddCameraToOverlayIfAvailable() {
            GameObject overlay = GameObject.Find("UnityOverlay");
            if (overlay != null) {
                UnityOverlay unityOverlay = overlay.GetComponent<UnityOverlay>();
                if (unityOverlay != null) {
                    unityOverlay.AddCamera(uiCamera);
                }
            }
        }

        private void RemoveCamera() {
            GameObject overlay = GameObject.Find("UnityOverlay");
            // Uses Unity's implicit bool checks, so objects already destroyed during teardown
            // count as missing.
            if (overlay && transform) {
                UnityOverlay unityOverlay = overlay.GetComponent<UnityOverlay>();
                if (unityOverlay) {
                    unityOverlay.RemoveCamera(uiCamera);
                }
            }
        }
    }
}
