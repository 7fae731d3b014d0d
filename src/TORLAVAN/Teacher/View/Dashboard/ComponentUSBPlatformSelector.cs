/*
 * A toggle for one USB target platform: clicking flips its flag in the shared
 * USBSettingsProxy.SelectedPlatforms and calls the supplied callback, and the tick image mirrors
 * that flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TORLAVAN.Core;
using TORLAVAN.Model;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentUSBPlatformSelector : MonoBehaviour
    {
        [SerializeField]
        protected Button buttonPlatform;

        [SerializeField]
        protected Image imageTick;

        [SerializeField]
        protected Text platformText;

        private USBSettingsProxy.USBSelectionPlatform platform;
        private Action onPlatformChange;

        public void Setup(USBSettingsProxy.USBSelectionPlatform platform, Action onPlatformChange)
        {
            this.platform = platform;
            SwitchImage();

            platformText.text = platform.ToString();

            this.onPlatformChange = onPlatformChange;

            buttonPlatform.onClick.AddListener(OnPlatformChangedClicked);
        }

        /// <summary>
        /// Polled each frame so the tick follows changes to the shared flags made elsewhere.
        /// </summary>
        protected void Update()
        {
            SwitchImage();
        }

        public bool IsSelected()
        {
            // HasFlag is true only when all bits of platform are set.
            return USBSettingsProxy.instance.SelectedPlatforms.HasFlag(platform);
        }

        private void OnPlatformChangedClicked()
        {
            // XOR flips just this platform's bits; for example, with A|B selected, clicking B
            // leaves A.
            USBSettingsProxy.instance.SelectedPlatforms ^= platform;
            SwitchImage();
            onPlatformChange();
        }

        private void SwitchImage()
        {
            imageTick.gameObject.SetActive(IsSelected());
        }
    }
}
