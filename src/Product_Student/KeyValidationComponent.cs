/*
 * Lets a user enter an activation key, shows it as characters separated by single spaces, and
 * sends the space-free key for validation. Awake wires the Next button and the text listener and
 * starts with Next disabled. Each edit reformats the text and enables Next only for a key of 12 to
 * 21 characters. Next or Enter hides old errors, locks the UI and calls the validation proxy. The
 * proxy's callback either hands the key and response data to KeyIsValidAction or unlocks the UI
 * and shows an error, and reports the outcome to analytics.
 */
using System;
using System.Text;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using TORLAVAN.Student.View;
using TORLAVAN.View;
using UView;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace Product_Student
{
    public class KeyValidationComponent : BaseLoginComponent
    {
        [SerializeField] RectTransform mainContainer;
        
        [SerializeField] protected Button buttonNext;
        [SerializeField] Button buttonErrorText;
        [SerializeField] InputField inputKey;
        [SerializeField] LocalisedText errorText;
        [SerializeField] ContentSizeFitter errorContentSizeFitter;
        [SerializeField] GameObject errorContainer;
        [SerializeField] Text textInfo;

        public override GameObject MainContainer => mainContainer.gameObject;

        public Action<string, JObject> KeyIsValidAction { get; set; }

        /// <summary>
        /// Removes all whitespace, so the displayed "A B C" yields "ABC"; this is the form that is
        /// validated and passed on.
        /// </summary>
        private string GetClearInputKey => System.Text.RegularExpressions.Regex.Replace(inputKey.text, @"\s+", "");

        public override void Awake()
        {
            base.Awake();

            ErrorText = errorText;
            ErrorContentSizeFitter = errorContentSizeFitter;
            ErrorContainer = errorContainer;
            ErrorButton = buttonErrorText;

            buttonNext.onClick.AddListener(HandleCheckKeyPressed);
            inputKey.onValueChanged.AddListener(OnTextChange);
            outlines.Add(inputKey.GetComponent<CustomInputFieldOutline>());
            inputKey.characterLimit = 44;

            SetInteractable(false);
        }

        protected void OnDestroy()
        {
            buttonNext.onClick.RemoveListener(HandleCheckKeyPressed);
            inputKey.onValueChanged.RemoveListener(OnTextChange);
        }

        public override void Disable(bool clearAllInput)
        {
            base.Disable(clearAllInput);

            if (clearAllInput) inputKey.text = "";

            // Ui
            SetUILocked(false);
        }

        public override void OnEnterPressed()
        {
            base.OnEnterPressed();

            HandleCheckKeyPressed();
        }

        void HandleCheckKeyPressed()
        {
            HideError();

            if (textInfo) textInfo.gameObject.SetActive(true);

            foreach (CustomInputFieldOutline outline in outlines) outline.ResetOutline();

            SetUILocked(true);
            // The UI stays locked until the callback. Only a Cancel result unlocks it; a Continue
            // result leaves it locked for the KeyIsValidAction handler.
            SolrarelProxy.instance.ValidateActivationCode(GetClearInputKey, HandleValidateSubscriptionKey);
        }

        void HandleValidateSubscriptionKey(FrontEndAction desiredAction, BackendResponse response, JObject data)
        {
            if (desiredAction == FrontEndAction.Continue)
            {
                // Collects each entry of the response's roles array as a string.
                var roles = data
                    .SelectTokens("$.roles[*]")
                    .Select(x => x.ToString()).ToList();
                // A student key is always accepted. A teacher key is accepted unless the current
                // view is ViewUnits, in which case the next branch rejects it with its own error
                // code.
                if (roles.Contains("ACE Student") || (roles.Contains("ACE Teacher") && !(ViewControllerProxy.instance.GetViewController().currentLocation is ViewUnits)))
                {
                    KeyIsValidAction.Invoke(GetClearInputKey, data);
                }
                else if (roles.Contains("ACE Teacher"))
                {
                    desiredAction = FrontEndAction.Cancel;
                    response.OverrideExceptionCode("teacherNavioActivationKey");
                }
                else // Other
                {
                    desiredAction = FrontEndAction.Cancel;
                    response.OverrideExceptionCode("nonNavioActivationKey");
                }
            }

            // Also reached when the branch above changed Continue to Cancel, so rejected roles
            // share the unlock-and-show-error path.
            if (desiredAction == FrontEndAction.Cancel)
            {
                SetUILocked(false);
                if (textInfo) textInfo.gameObject.SetActive(false);

                ShowError(response.exceptionCode, true);
            }

            // Sends the final action after any change above, so a rejected teacher key counts as a
            // failure.
            Analytics.AnalyticsTrackerProxy.instance.SendActivationCodeEntered(desiredAction == FrontEndAction.Continue);
        }

        public void SetUILocked(bool locked)
        {
            this.locked = locked;

            // Ui
            buttonNext.interactable = !locked;
            inputKey.interactable = !locked;
        }

        void OnTextChange(string s)
        {
            // Rebuilds the display text: whitespace is stripped, a space follows each character
            // and the trailing space is trimmed, so typing "AB C" gives "A B C".
            string tempText = GetClearInputKey;

            StringBuilder sb = new StringBuilder(tempText.Length * 2);

            foreach (char ch in tempText)
            {
                sb.Append(ch);
                sb.Append(' ');
            }

            tempText = sb.ToString();
            tempText = tempText.Trim();

            // Setting the text fires onValueChanged again. That second pass builds the same
            // string, so the recursion stops after one step.
            if (tempText != inputKey.text)
            {
                inputKey.text = tempText;
                bool hasText = !string.IsNullOrEmpty(inputKey.text);
                if (hasText)
                {
                    string trimText = GetClearInputKey;
                    // Length is counted without spaces: 12 to 21 characters enable Next, while 11
                    // or 22 leave it disabled.
                    SetInteractable(hasText && trimText.Length > 11 && trimText.Length < 22);
                }
                else
                {
                    SetInteractable(false);
                }
            }

            // Keeps the caret at the end, since reformatting shifts character positions.
            inputKey.caretPosition = inputKey.text.Length;
        }

        protected void SetInteractable(bool newValue)
        {
            buttonNext.interactable = newValue;
        }
    }
}
