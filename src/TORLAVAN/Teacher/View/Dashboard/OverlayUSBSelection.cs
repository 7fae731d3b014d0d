/*
 * Lets the user pick one USB drive and enter an install count before going on to level selection.
 * On show the buttons are wired and the drives are rescanned; the scan coroutine destroys the old
 * rows, builds one row per drive found and auto-selects the first. Selecting a row stores its
 * drive in USBSettingsProxy and deselects the other rows, so at most one row stays selected.
 * SelectUSB accepts a count that parses as an integer and is at most 25, then stores it and opens
 * level selection.
 */
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class OverlayUSBSelection : TORLAVAN.View.AbstractTORLAVANView
    {
        [SerializeField] private Button CloseButton;
        [SerializeField] private Button SelectUSBButton;
        [SerializeField] private Button RefreshUSBButton;
        [SerializeField] private ComponentUSB ComponentUSBButton;
        [SerializeField] private GameObject ComponentUSBContainer;
        [SerializeField] private Color evenColor;
        [SerializeField] private Color unevenColor;
        [SerializeField] private Text numberOfInstallsInput;
        [SerializeField] private Text refreshingText;

        /// <summary>
        /// Rebuilt on every refresh; rows are destroyed and the list cleared before a new scan.
        /// </summary>
        private List<ComponentUSB> components = new List<ComponentUSB>();
        
        protected override void OnShowStart(object data)
        {
            CloseButton.onClick.AddListener(() => this.CloseOverlay(this));
            SelectUSBButton.onClick.AddListener(SelectUSB);
            RefreshUSBButton.onClick.AddListener(RefreshUSBs);
            
            ValidateNextButton();
            // The first validation runs before any row exists, so Select USB starts disabled until
            // the scan finishes.
            RefreshUSBs();
        }

        private void SelectUSB()
        {
            if (!ValidateNextButton())
            {
                return;
            }

            var numberOfInstalls = 0;
            // Input such as "five" or "3.5" fails to parse, opens an error popup and leaves this
            // overlay open.
            if (!int.TryParse(numberOfInstallsInput.text, out numberOfInstalls))
            {
                Debug.Log("Number of installations failed to parse "+numberOfInstallsInput.text);
                ErrorPopupProxy.instance.OpenProxyErrorPopup("USB configuration error", USBProxy.instance, "Number of installs has to be a number", OnErrorBackPressed);
                return;
            }
            
            Debug.Log("Number of installations: "+numberOfInstalls);
            
            // Example: 25 is accepted and 26 opens the error popup.
            if (numberOfInstalls > 25)
            {
                ErrorPopupProxy.instance.OpenProxyErrorPopup("USB configuration error", USBProxy.instance, "Maximum number of installs is 25", OnErrorBackPressed);
                return;
            }
            
            USBSettingsProxy.instance.NumberOfInstalls = numberOfInstalls;
            OpenOverlay<OverlayUSBLevelSelection>();
            CloseOverlay(this);
        }

        private void RefreshUSBs()
        {
            StartCoroutine(RefreshUSBCoroutine());
        }

        private IEnumerator RefreshUSBCoroutine()
        {
            refreshingText.gameObject.SetActive(true);
            // Waiting for the end of the frame lets the refreshing text be drawn before the old
            // rows are removed and the scan runs.
            yield return new WaitForEndOfFrame();

            foreach (ComponentUSB component in components)
            {
                Destroy(component.gameObject);
            }

            components.Clear();
            yield return null;

            // ScanUSBs is called directly inside the coroutine, so the scan itself runs within a
            // single frame.
            var usbs = USBScanHelper.ScanUSBs();
            yield return null;

            for (int i = 0; i < usbs.Count; i++)
            {
                ComponentUSB component = Instantiate(ComponentUSBButton, ComponentUSBContainer.transform, false);
                var color = i % 2 == 0 ? evenColor : unevenColor;
                
                // Row 0 is passed true as its initial selected state. OnComponentSelected runs for
                // it before it is added to components, so at that point it only stores the drive
                // in USBSettingsProxy.
                component.Setup(color, usbs[i], i == 0);
                if (i == 0)
                {
                    OnComponentSelected(component);
                }
                
                components.Add(component);
                // Clicks on a row later go through OnComponentSelected, which keeps the
                // single-selection rule.
                component.OnComponentSelected += OnComponentSelected;
            }

            yield return null;

            refreshingText.gameObject.SetActive(false);
            // Runs after the new rows exist, enabling Select USB whenever a drive was found and
            // selected.
            ValidateNextButton();
        }

        private void OnErrorBackPressed()
        {
            
        }

        private bool ValidateNextButton()
        {
            foreach (ComponentUSB component in components)
            {
                if (component.Selected)
                {
                    SelectUSBButton.interactable = true;
                    return true;
                }
            }
            
            SelectUSBButton.interactable = false;
            return false;
        }

        /// <summary>
        /// Example: with three rows, clicking the second calls Select(false), Select(true) and
        /// Select(false), so only that row stays selected.
        /// </summary>
        private void OnComponentSelected(ComponentUSB component)
        {
            USBSettingsProxy.instance.SelectedDrive = component.Drive;
            
            for (int i = 0; i < components.Count; i++)
            {
                components[i].Select(components[i] == component);
            }
            
            this.ValidateNextButton();
        }
    }
}
