/*
 * Starts writing to the USB when shown, then mirrors the installer and content progress from
 * USBProxy every frame as percentages and bar fills. Once both writes report done it stamps the
 * end time and swaps to the completion overlay; Cancel stops all operations and just closes.
 */
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.View;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class OverlayUSBProgress : AbstractTORLAVANView
    {
        [SerializeField]
        private Text installerProgressText = null;
        [SerializeField]
        private RectTransform installerProgressBarFill = null;
        [SerializeField]
        private Text installerDescriptionText = null;

        [SerializeField]
        private Text contentProgressText = null;
        [SerializeField]
        private RectTransform contentProgressBarFill = null;
        [SerializeField]
        private Text contentDescriptionText = null;

        [SerializeField]
        protected Button cancelButton = null;

        protected override void OnShowStart(object data)
        {
            cancelButton.onClick.AddListener(OnButtonCancelClicked);

            // Writing begins as soon as this overlay is shown, not on a button press.
            USBManager.StartUSBWriting();
        }

        protected override void Update()
        {
            float installerProgress = USBProxy.instance.InstallerProgress;
            float contentProgress = USBProxy.instance.ContentProgress;

            // Example: a progress of 0.456 shows Floor(45.6) as "45%" and sets the fill's right
            // anchor to 0.456 of its parent.
            installerProgressText.text = Mathf.Floor(installerProgress * 100).ToString() + "%";
            installerProgressBarFill.anchorMax = new Vector2(installerProgress, 1);
            installerDescriptionText.text = USBProxy.instance.InstallerDescription;

            contentProgressText.text = Mathf.Floor(contentProgress * 100).ToString() + "%";
            contentProgressBarFill.anchorMax = new Vector2(contentProgress, 1);
            contentDescriptionText.text = USBProxy.instance.ContentDescription;

            base.Update();

            // Both flags must be true; EndTime is set before the completion overlay opens, as that
            // overlay comes right after.
            if (USBProxy.instance.ContentWrittingDone == true && USBProxy.instance.InstallerWrittingDone == true)
            {
                USBProxy.instance.EndTime = DateTime.Now;
                OpenOverlay<OverlayUSBCompleted>();
                CloseOverlay(this);
            }
        }

        private void OnButtonCancelClicked()
        {
            // Cancelling closes this overlay without opening any other.
            USBProxy.CancelAllOperations();
            CloseOverlay(this);
        }
    }
}
