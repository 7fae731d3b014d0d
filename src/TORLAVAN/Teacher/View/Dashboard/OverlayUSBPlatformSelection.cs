/*
 * Lists target platforms for the USB and lets the user continue only once at least one is
 * selected. Awake wires the buttons and instantiates a selector for each USBSelectionPlatform
 * value whose name contains "linux" in any letter case, and each selector reports changes back so
 * the Next button is revalidated. Next opens the progress overlay; Close returns to level
 * selection.
 */
using System.Collections.Generic;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class OverlayUSBPlatformSelection : AbstractTORLAVANView
    {
        [SerializeField]
        protected Button nextButton = null;
        [SerializeField]
        protected Button closeButton = null;

        [SerializeField]
        private GameObject listRoot = null;

        [SerializeField]
        private ComponentUSBPlatformSelector usbPlatformComponent = null;

        /// <summary>
        /// Filled once in Awake, so the rows are built a single time for each instance of this
        /// view.
        /// </summary>
        private List<ComponentUSBPlatformSelector> platforms;

        protected void Awake()
        {
            nextButton.onClick.AddListener(OnNextButtonClicked);
            closeButton.onClick.AddListener(OnCloseButtonClicked);

            SpawnPlatformComponents();
            ValidateNextButton();
        }

        private void SpawnPlatformComponents()
        {
            this.platforms = new List<ComponentUSBPlatformSelector>();
            // Enum.GetValues returns an array of the enum's own type, so this cast succeeds.
            USBSettingsProxy.USBSelectionPlatform[] enumValues = System.Enum.GetValues(typeof(USBSettingsProxy.USBSelectionPlatform)) as USBSettingsProxy.USBSelectionPlatform[];

            foreach (USBSettingsProxy.USBSelectionPlatform enumValue in enumValues)
            {
                string platformName = enumValue.ToString();
                Debug.Log($"Platform option [{platformName}]");

                // ToLower makes the match case-insensitive; values without "linux" in their name
                // get no selector.
                if (platformName.ToLower().Contains("linux"))
                {
                    ComponentUSBPlatformSelector platformComponent = Instantiate(this.usbPlatformComponent, this.listRoot.transform, false);
                    platformComponent.Setup(enumValue, OnUSBPlatformChange);

                    this.platforms.Add(platformComponent);
                }
            }
        }

        private void OnUSBPlatformChange()
        {
            ValidateNextButton();
        }

        /// <summary>
        /// Returns true if atleast one selected.
        /// </summary>
        private bool ValidateNextButton()
        {
            // Stops at the first selected platform. With an empty list, as when no enum name
            // matches, Next stays disabled.
            foreach (ComponentUSBPlatformSelector platformComponent in this.platforms)
            {
                if(platformComponent.IsSelected() == true)
                {
                    this.nextButton.interactable = true;
                    return true;
                }
            }

            this.nextButton.interactable = false;
            return false;
        }

        private void OnNextButtonClicked()
        {
            // Repeats the check so a click cannot proceed while nothing is selected.
            if(ValidateNextButton() == false)
            {
                return;
            }

            Debug.Log($"Selected platforms: {USBSettingsProxy.instance.SelectedPlatforms}");
            OpenOverlay<OverlayUSBProgress>();
            CloseOverlay(this);
        }

        private void OnCloseButtonClicked()
        {
            // Returns to level selection, where the user can change the chosen levels.
            OpenOverlay<OverlayUSBLevelSelection>();
            CloseOverlay(this);
        }
    }
}
