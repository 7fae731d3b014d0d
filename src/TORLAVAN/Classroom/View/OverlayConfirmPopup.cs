/*
 * A yes/no confirmation overlay. Callers pass a Data value that carries the message, both actions
 * and the button labels. OnShowStart copies the actions into fields, shows each button only when
 * its action is set, and wires the click handlers. Each handler runs its action first and then
 * closes the overlay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.View;
namespace TORLAVAN.Classroom.View
{
    public class OverlayConfirmPopup : AbstractTORLAVANView
    {
        /***********************************
         * INSTANCE VARIABLES
         ***********************************/

        public struct Data
        {
            public string Message;

            public Action YesAction;
            public string YesText;

            public Action NoAction;
            public string NoText;

            /// <summary>
            /// Only the yes action is required; the no action defaults to null, which hides the no
            /// button, and the labels default to "Yes" and "No".
            /// </summary>
            public Data(string message, Action yesAction, Action noAction = null, string yesText = "Yes", string noText = "No")
            {
                this.Message = message;

                this.YesAction = yesAction;
                this.YesText = yesText;

                this.NoAction = noAction;
                this.NoText = noText;
            }
        }

        [SerializeField]
        Text messageText;

        [SerializeField]
        Button yesButton;
        [SerializeField]
        Text yesButtonText;

        [SerializeField]
        Button noButton;
        [SerializeField]
        Text noButtonText;

        Action yesAction;
        Action noAction;

        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);

            // Unboxing cast: data must be a Data value, and a null or different value throws.
            var _data = (Data)data;

            yesAction = _data.YesAction;
            noAction = _data.NoAction;

            messageText.text = _data.Message;

            yesButton.gameObject.SetActive(yesAction != null);
            yesButtonText.text = _data.YesText;

            noButton.gameObject.SetActive(noAction != null);
            noButtonText.text = _data.NoText;

            // Removing the handlers before adding them keeps exactly one of each across repeated
            // shows.
            yesButton.onClick.RemoveListener(OnYesButtonClicked);
            noButton.onClick.RemoveListener(OnNoButtonClicked);
            yesButton.onClick.AddListener(OnYesButtonClicked);
            noButton.onClick.AddListener(OnNoButtonClicked);
        }

        /// <summary>
        /// Reached only while yesAction is set, because OnShowStart hides the button otherwise.
        /// </summary>
        void OnYesButtonClicked()
        {
            yesAction.Invoke();
            CloseOverlay(this);
        }

        void OnNoButtonClicked()
        {
            noAction.Invoke();
            CloseOverlay(this);
        }
    }
}
