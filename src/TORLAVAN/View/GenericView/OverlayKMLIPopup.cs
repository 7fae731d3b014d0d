/*
 * A keep-me-logged-in prompt. The caller receives the agreement toggle's state through an optional
 * callback when OK is pressed, and the overlay then closes itself.
 */
namespace TORLAVAN.View.GenericView
{
    using System;
    using Analytics;

    using UnityEngine;
    using UnityEngine.UI;

    public class OverlayKMLIPopup : AbstractTORLAVANView
    {
        public struct Data
        {
            public readonly Action<bool> OkAction;

            public Data(Action<bool> okAction = null)
            {
                OkAction = okAction;
            }
        }

        [SerializeField]
        private Toggle agreementToggle;
        [SerializeField]
        private Button okButton;

        private Action<bool> _okAction;

        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);

            AnalyticsTrackerProxy.instance.RegisterScreenView("KMLI Popup");

            // Show data is optional; without it no callback is stored, and OK only closes the
            // popup.
            if (data != null)
            {
                var _data = (Data)data;
                _okAction = _data.OkAction;
            }

            okButton.onClick.AddListener(OnOkButtonClicked);
            // Every change to the toggle is recorded as a click, whatever its new value.
            agreementToggle.onValueChanged.AddListener((isOn) => { AnalyticsTrackerProxy.instance.RegisterButtonClick("Stay logged in"); });
        }

        private void OnOkButtonClicked()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Save and continue");
            // The callback gets true when the user ticked the agreement toggle.
            _okAction?.Invoke(agreementToggle.isOn);
            CloseOverlay(this);
        }
    }
}
