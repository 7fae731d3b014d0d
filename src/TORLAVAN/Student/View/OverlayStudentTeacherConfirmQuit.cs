using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.View;
using TMPro;
using UMA;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Overlay teacher settings class
    /// </summary>
    public class OverlayStudentTeacherConfirmQuit : AbstractTORLAVANView
    {
        #region Unity lookup
        /// <summary>
        /// Button close
        /// </summary>
        [Header("Components")]
        [SerializeField]
        private Button buttonClose = null;
        /// <summary>
        /// Button submit
        /// </summary>
        [SerializeField]
        private Button buttonSubmit = null;
        /// <summary>
        /// Button forgot password
        /// </summary>
        [SerializeField]
        private Button buttonForgotPassword = null;
        /// <summary>
        /// Message text text widget
        /// </summary>
        [SerializeField]
        private Text messageText = null;
        /// <summary>
        /// Password text text widget
        /// </summary>
        [SerializeField]
        private InputField passwordText = null;
        /// <summary>
        /// Screen animator class
        /// </summary>
        [SerializeField]
        private ScreenAnimator screenAnimator = null;
        /// <summary>
        /// Error root game object
        /// </summary>
        [SerializeField]
        private GameObject errorRoot = null;
        /// <summary>
        /// Animator panel
        /// </summary>
        [SerializeField]
        protected Animator animatorPanel = null;

        protected override void OnCreate()
        {
            // Setting up the button listeners.
            buttonClose.onClick.AddListener(HandleClosePressed);
            buttonSubmit.onClick.AddListener(HandleSubmitPressed);
            buttonForgotPassword.onClick.AddListener(HandleForgotPasswordPressed);

            // Built once per view instance as "<firstName>, <localised teacherConfirmPassword
            // text>", from the user authenticated when the overlay is created.
            messageText.text = $"{UserProxy.instance.AuthedUser.firstName}, {LocalisationController.instance.GetString("teacherConfirmPassword")}";
        }
        /// <summary>
        /// Destroy view and remove all listeners
        /// </summary>
        public override void DestroyView()
        {
            base.DestroyView();

            // Removing the button listeners
            buttonClose.onClick.RemoveListener(HandleClosePressed);
            buttonSubmit.onClick.RemoveListener(HandleSubmitPressed);
            buttonForgotPassword.onClick.RemoveListener(HandleForgotPasswordPressed);
        }
        #endregion
        //.........................................................................................
        #region Button handlers
        /// <summary>
        /// Forgot password
        /// </summary>
        private void HandleForgotPasswordPressed()
        {
            // Opens the forgot-password address externally. The overlay stays open.
            Application.OpenURL(EndpointProxy.FORGOT_PASSWORD);
        }
        /// <summary>
        /// Show and start, play the screen animator,
        /// disable error root, and select the password field.
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            screenAnimator.PlayIntro();

            // Hides any error left from a previous attempt each time the screen opens. The field
            // is selected so typing can start at once.
            errorRoot.SetActive(false);
            passwordText.Select();
        }

        /// <summary>
        /// Start the hide and close coroutine.
        /// </summary>
        private void HandleClosePressed()
        {
            StartCoroutine(HideAndClose());
        }

        /// <summary>
        /// If the submit button was pressed
        /// </summary>
        private void HandleSubmitPressed()
        {
            CheckPasswordSubmit();
        }
        /// <summary>
        /// Check password to make sure the confirm password
        /// is equal to the logged in teacher's password.
        /// </summary>
        private void CheckPasswordSubmit()
        {
            JObject userResults;
            JObject teacherResults;

            bool hasErrors;

            string username = UserProxy.instance.AuthedUser.userName;
            string password = passwordText.text;

            // Only the boolean result decides the outcome. The returned JSON objects and hasErrors
            // are not read. Because of the out parameters, the answer is available on this same
            // frame.
            if (BackendProxy.instance.GetUserData(username, password, out userResults, out teacherResults, out hasErrors))
            {
                // Success plays the outro and returns to the dashboard. Failure shows the error,
                // shakes the panel and refocuses the field.
                StartCoroutine(HideAndQuit());
            }
            else
            {
                StartCoroutine(HandleError());
            }
        }
        /// <summary>
        /// Handled error and start animator
        /// </summary>
        private IEnumerator HandleError()
        {
            // wait one frame to make sure the selection happens _after_ it is selected!
            yield return null;

            errorRoot.SetActive(true);
            // "Shake" must be a state name in animatorPanel's controller.
            animatorPanel.Play("Shake");
            passwordText.Select();
            // ActivateInputField puts the caret back so the user can retype without clicking.
            passwordText.ActivateInputField();
        }
        /// <summary>
        /// On hitting close button, hide and close.
        /// </summary>
        private IEnumerator HideAndClose()
        {
            yield return screenAnimator.PlayOutro();

            CloseOverlay(this);
        }
        /// <summary>
        /// Play the outro and go back to the dashboard
        /// </summary>
        private IEnumerator HideAndQuit()
        {
            yield return screenAnimator.PlayOutro();

            // Navigation happens only after the outro completes.
            SubscriptionBasedActions.GoBackToDashboard();
        }
        #endregion
        //.........................................................................................
        #region Input update

        /// <summary>
        /// Update elements on user input
        /// </summary>
        protected override void Update()
        {
            // Both the main Return key and the keypad Enter key submit.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                OnEnterPressed();
            }
        }

        /// <summary>
        /// If the enter key is pressed and a password
        /// was entered, check the password.
        /// </summary>
        private void OnEnterPressed()
        {
            // An empty field is ignored, so Enter with no password neither calls the backend nor
            // shows the error.
            if (!string.IsNullOrEmpty(passwordText.text))
            {
                CheckPasswordSubmit();
                // Refocuses right away. After a failed check, HandleError refocuses again one
                // frame later.
                passwordText.Select();
                passwordText.ActivateInputField();
            }
        }
        #endregion
    }
}
