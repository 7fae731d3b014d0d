/*
 * Runs the username and password login form. Edits enable Next only while both fields hold text,
 * and Next or Enter locks the form and calls UserProxy.Login with the remember-me choice. The
 * result returns through UserProxy's EventLogin, which OnShowStart subscribes and DestroyView
 * unsubscribes. On success the username goes to LoginAction. On failure the form unlocks and the
 * failure goes to analytics; a partially registered user is then sent to a migration overlay, and
 * any other error is shown below the form, which grows to fit and shakes.
 */
using Analytics;
using DG.Tweening;
using TORLAVAN.Student.View;
using System;
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Model;
using TORLAVAN.View;


namespace Product_Student
{
    public class MainLoginComponent : BaseLoginComponent
    {
        [SerializeField] private RectTransform mainContainer;
        [SerializeField] protected Button buttonNext;
        [SerializeField] protected Image buttonNextBlueBackground;
        [SerializeField] protected Animator _animatorPanel;
        [SerializeField] protected Text[] enablingText;

        [SerializeField] InputField _inputUsername;
        [SerializeField] InputField _inputPassword;
        [SerializeField] Toggle _buttonRememberMe;
        [SerializeField] RectTransform wrapperTwo;
        [SerializeField] GameObject createNewAccount;
        [SerializeField] GameObject studentHelpInfoDisplay;
        [SerializeField] LocalisedText errorText;
        [SerializeField] ContentSizeFitter errorContentSizeFitter;
        [SerializeField] GameObject errorContainer;
        [SerializeField] Button createAnAccount;

        private float pureHeight;

        public override GameObject MainContainer => mainContainer.parent.gameObject;

        public Action<string> LoginAction { get; set; }

        public override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            ErrorText = errorText;
            ErrorContentSizeFitter = errorContentSizeFitter;
            ErrorContainer = errorContainer;

            // Events
            buttonNext.onClick.AddListener(HandleLoginPressed);

            _inputUsername.onValueChanged.AddListener(OnTextChange);
            _inputPassword.onValueChanged.AddListener(OnTextChange);

            UserProxy.instance.EventLogin += HandleEventLogin;
            outlines.Add(_inputUsername.GetComponent<CustomInputFieldOutline>());
            outlines.Add(_inputPassword.GetComponent<CustomInputFieldOutline>());

            createAnAccount.onClick.AddListener(OnCreateAccountButtonClicked);

            // Height without any error text, recorded on each show; every error resizes from this
            // value so repeated errors do not add up.
            pureHeight = mainContainer.sizeDelta.y;
        }

        public override void DestroyView()
        {
            base.DestroyView();

            // Events
            UserProxy.instance.EventLogin -= HandleEventLogin;

            buttonNext.onClick.RemoveListener(HandleLoginPressed);

            _inputUsername.onValueChanged.RemoveListener(OnTextChange);
            _inputPassword.onValueChanged.RemoveListener(OnTextChange);
        }

        public override void Disable(bool clearAllInput)
        {
            base.Disable(clearAllInput);

            // Ui
            if (clearAllInput)
            {
                _inputUsername.text = "";
                _inputPassword.text = "";
                _buttonRememberMe.isOn = false;
            }
        }

        /// <summary>
        /// Enter submits only when both fields are non-empty; the Next button follows the same rule
        /// through SetInteractable.
        /// </summary>
        public override void OnEnterPressed()
        {
            // Validate inputs
            if (!string.IsNullOrEmpty(_inputUsername.text) && !string.IsNullOrEmpty(_inputPassword.text))
            {
                HandleLoginPressed();
            }
        }

        void HandleLoginPressed()
        {
            // Don't attempt login if no email or password entered
            if (_inputUsername.text.Length == 0 && _inputPassword.text.Length == 0)
            {
                return;
            }

            HideError();
            foreach (CustomInputFieldOutline outline in outlines) outline.ResetOutline();

            // Greys the button while the request runs; the failure branch of HandleEventLogin
            // restores the blue colour.
            buttonNextBlueBackground.color = Color.gray;
            ToggleUILocked(true);

            // Get inputs
            string username = _inputUsername.text;
            string password = _inputPassword.text;

            // Login
            UserProxy.instance.Login(username, password, _buttonRememberMe.isOn);
        }

        void OnCreateAccountButtonClicked()
        {
            // Analytics label taken from LoginProxy's teacher claim.
            string isTeacher = LoginProxy.instance.UserClaimsHeIsATeacher ? "Teacher" : "Student";
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Create An Account " + isTeacher);

            if (LoginProxy.instance.UserClaimsHeIsATeacher)
            {
                Application.OpenURL(EndpointProxy.CREATE_ACCOUNT);
            }
            else
            {
                Application.OpenURL(EndpointProxy.CREATE_ACCOUNT);
            }
        }

        void HandleEventLogin(bool success, string message, string payload)
        {
            if (success)
            {
                Debug.Log("[ViewLogin] Logged In");
                // Passes the entered username to the handler, not the payload.
                LoginAction(_inputUsername.text);
            }
            else
            {
                ToggleUILocked(false);

                buttonNextBlueBackground.color = UtilsColor.HexToColor("1A56F3FF");

                // Analytics
                AnalyticsTrackerProxy.instance.SendLoginFailed(message);

                // Partial registration
                if (message == "SolrarelPortal.PartialRegistration")
                {
                    // This failure code skips the error text. The password is cleared and the
                    // migration overlay opens through the ViewLogin component on this object.
                    Debug.Log("SolrarelPortalPartialRegistration");
                    _inputPassword.text = "";
                    GetComponent<ViewLogin>().OpenOverlay<OverlayMigrateUserToSOLRAREL>();
                    return;
                }

                Debug.Log("ERROR");
                // The callback receives the height of the shown error: a 300-unit form with a
                // 40-unit error becomes 340 units tall. The panel then plays its Shake animation.
                ShowError(message, true, (errorHeight) =>
                {
                    mainContainer.sizeDelta = new Vector2(mainContainer.sizeDelta.x, pureHeight + errorHeight);
                    _animatorPanel.Play("Shake");
                });
            }
        }

        /// <summary>
        /// Sets the base-class locked flag and disables the Next button, both fields and the
        /// remember-me toggle, so nothing can change while a login is pending.
        /// </summary>
        protected void ToggleUILocked(bool locked)
        {
            this.locked = locked;

            // Ui
            buttonNext.interactable = !locked;
            _buttonRememberMe.interactable = !locked;
            _inputUsername.interactable = !locked;
            _inputPassword.interactable = !locked;
        }

        void OnTextChange(string s)
        {
            // A value of exactly one space clears the username. That assignment re-enters this
            // method with an empty value, which then disables Next.
            if (s == " ")
            {
                _inputUsername.text = string.Empty;
                return;
            }

            var hasText = !String.IsNullOrEmpty(_inputUsername.text) && !String.IsNullOrEmpty(_inputPassword.text);
            SetInteractable(hasText);
        }

        public void Configure(bool isStudent, string username)
        {
            createNewAccount.SetActive(true);
            studentHelpInfoDisplay.SetActive(isStudent);
            if (!String.IsNullOrEmpty(username))
            {
                _inputUsername.text = username;
            }

            if (isStudent)
            {
                // The student layout sits at the origin and shows the help info. For teachers the
                // wrapper moves left by half its width, so a 400-unit wrapper moves to x = -200.
                wrapperTwo.anchoredPosition = new Vector2(0f, 0f);
                studentHelpInfoDisplay.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f);
            }
            else
            {
                wrapperTwo.anchoredPosition = new Vector2(-(wrapperTwo.rect.width / 2f), 0f);
            }
        }

        /// <summary>
        /// The background and text colours change only when the state flips. Texts under the Next
        /// button turn white, other enabling texts turn black, and all turn grey when disabled.
        /// </summary>
        protected void SetInteractable(bool newValue)
        {
            if (newValue != buttonNextBlueBackground.gameObject.activeSelf)
            {
                buttonNextBlueBackground.gameObject.SetActive(newValue);
                foreach (var text in enablingText)
                {
                    text.color = newValue ? (text.transform.parent == buttonNext.transform ? Color.white : Color.black) : Color.gray;
                }
            }
            buttonNext.interactable = newValue;
        }
    }
}
