/*
 * Shows one selectable level-plan row per TapAndTeach subscription, then checks that the chosen
 * content fits on the selected drive before moving on to platform selection. OnShowStart
 * subscribes to the USBLevelSelection helper's two callbacks, wires the buttons and starts a
 * coroutine that builds the rows one per frame, registers each row with the helper and finally
 * reorders the rows by bundle name. Create USB runs PrepareData, which downloads libraries,
 * gathers the files, estimates their size and, unless the space check fails with a known drive
 * size, fires OnPrepareDataComplete to open the platform overlay. The Create USB button is
 * interactive only while the helper reports a selected row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class OverlayUSBLevelSelection : TORLAVAN.View.AbstractTORLAVANView
    {
        /// <summary>
        /// Holds the subscription-to-row map and the two callbacks this view subscribes to. It is
        /// created once per view instance, so the rows it tracks are the ones this view built.
        /// </summary>
        private USBLevelSelection USBLevelSelection = new USBLevelSelection();

        [SerializeField] private Button CloseButton;
        [SerializeField] private Button DeleteAllButton;
        [SerializeField] private Button DownloadAllButton;
        [SerializeField] private Button CreateUSBButton;
        [SerializeField] private GameObject ErrorMessage;
        /// <summary>
        /// Prefab instantiated once per subscription under LevelButtonContainer.
        /// </summary>
        [SerializeField] private ComponentLevelPlan LevelButtonComponent;
        [SerializeField] private GameObject LevelButtonContainer;
        /// <summary>
        /// Rows alternate between evenColor and unevenColor by their index.
        /// </summary>
        [SerializeField] private Color evenColor;
        [SerializeField] private Color unevenColor;
        [SerializeField] private Text LoadingText;
        
        /// <summary>
        /// The callbacks are subscribed before the coroutine starts because SetupLevelPlans invokes
        /// OnSetupLevelPlansComplete at its end. ValidateNextButton runs before the coroutine's
        /// first yield has passed, when no row exists yet, so Create USB starts disabled.
        /// </summary>
        protected override void OnShowStart(object data)
        {
            this.USBLevelSelection.OnPrepareDataComplete += ShowUSBPlatformSelectionOverlay;
            this.USBLevelSelection.OnSetupLevelPlansComplete += HideLoadingText;

            DisableErrorMessage();
            RegisterCallbacks();

            List<SubscriptionVO> subscriptions = SubscriptionProxy.instance.GetSubscriptions(SubscriptionVO.SubscriptionType.TapAndTeach);
            StartCoroutine(SetupLevelPlans (subscriptions));

            ValidateNextButton();
        }

        private void RegisterCallbacks()
        {
            CloseButton.onClick.AddListener(OnCloseButtonClick);
            DeleteAllButton.onClick.AddListener(OnDeleteAllButtonClick);
            DownloadAllButton.onClick.AddListener(OnDownloadAllButtonClick);
            CreateUSBButton.onClick.AddListener(OnCreateUSBButtonClick);
        }

        private void DisableErrorMessage()
        {
            ErrorMessage.SetActive(false);
        }

        /// <summary>
        /// A null list logs an error and stops before OnSetupLevelPlansComplete is invoked, so the
        /// loading text is never hidden in that case. Otherwise one row is built per frame.
        /// </summary>
        private IEnumerator SetupLevelPlans(List<SubscriptionVO> subscriptions)
        {
            if (subscriptions == null)
            {
                Debug.LogError(" USB SetupLevelPlans: subscription list is null");
                yield break;
            }

            yield return null;

            for (int i = 0; i < subscriptions.Count; i++)
            {
                // Unity's bool conversion of this is false once the view object has been
                // destroyed, so no row is instantiated into a destroyed view during the frames
                // this coroutine waits.
                if (this == true)
                {
                    ComponentLevelPlan component = Instantiate(LevelButtonComponent, LevelButtonContainer.transform, false);
                    // Example: rows 0, 2 and 4 get evenColor; rows 1 and 3 get unevenColor.
                    Color color = i % 2 == 0 ? this.evenColor : this.unevenColor;

                    // The course is resolved for the current platform only.
                    CourseVO courseVO = USBManager.GetOrCacheSubscriptionToCourse(subscriptions[i], new[] { RCFContent.CurrentPlatform });

                    string bundleDisplayName;

                    // Null when Bundle is null or empty; such a row is still shown and tracked,
                    // but it is not added to the sorted map.
                    bundleDisplayName = subscriptions[i].Bundle?.FirstOrDefault()?.DisplayName;

                    component.Setup(courseVO, color, LevelButtonContainer.transform.parent as RectTransform, i, bundleDisplayName, OnComponentLevelTickChanged);
                    // Each row goes into the subscription map, but only the first row for each
                    // non-null bundle name goes into the sorted map.
                    this.USBLevelSelection.AddToComponent(subscriptions[i], component);
                    this.USBLevelSelection.AddToSortedComponent(bundleDisplayName, component);
                    yield return null;
                }
            }

            if (this == true)
            {
                this.USBLevelSelection.UpdateSortedComponents();
            }

            yield return null;
			
            // Invoked outside the existence check, so HideLoadingText runs even when the loop
            // skipped every row.
            this.USBLevelSelection.OnSetupLevelPlansComplete();
        }

        private void HideLoadingText()
        {
            if (LoadingText != null && LoadingText.gameObject.activeInHierarchy)
            {
                LoadingText.gameObject.SetActive(false);
            }
        }

        private void OnComponentLevelTickChanged()
        {
            ValidateNextButton();
        }

        /// <summary>
        /// Closing goes back to the drive selection overlay rather than simply dismissing this one.
        /// </summary>
        private void OnCloseButtonClick()
        {
            OpenOverlay<OverlayUSBSelection>();
            CloseOverlay(this);
        }

        /// <summary>
        /// Repeats the button's interactable check in case a click arrives while nothing is
        /// selected.
        /// </summary>
        private void OnCreateUSBButtonClick()
        {
            if (this.USBLevelSelection.HasSelectedComponents == false)
            {
                return;
            }

            StartCoroutine(PrepareData());
        }

        /// <summary>
        /// Libraries are downloaded before SetupContent gathers the file list and computes
        /// ContentSize, which HasEnoughDiskSpace compares against the drive.
        /// </summary>
        private IEnumerator PrepareData()
        {
            List<SubscriptionVO> subscriptionsToStore = this.USBLevelSelection.GetSelectedSubscriptions();
            // Read once here for the log and the branch below; HasEnoughDiskSpace queries the
            // drive again. The log treats -1 as a size that could not be estimated.
            long _USBAvailableSpace = this.USBLevelSelection.GetUSBAvailableSpace();

            // 1. Download libraries
            yield return USBProxy.instance.DownloadLibraries(subscriptionsToStore);

            // 2. Setup Content to copy
            this.USBLevelSelection.SetupContent(subscriptionsToStore);

            // 3. Get Installer and library disk usage
            Debug.Log($"USB PrepareData:\nContent size: {this.USBLevelSelection.ContentSize} || Space available on USB: {_USBAvailableSpace}.");

            // Example: with ContentSize 4,000,000 and 3,000,000 bytes available, the error popup
            // opens and the coroutine stops. With -1 available, only an error is logged and the
            // flow goes on to OnPrepareDataComplete.
            if (this.USBLevelSelection.HasEnoughDiskSpace == false)
            {
                if (_USBAvailableSpace == -1)
                {
                    Debug.LogError("Could not estimate the USB size.");
                }
                else
                {
                    ErrorPopupProxy.instance.OpenProxyErrorPopup("USB disk error", USBProxy.instance, "Not enough available size on disk.", OnErrorBackPressed);
                    Debug.LogError("Not enough available size on disk.");
                    yield break;
                }
            }

            // Invoke on prepare data complete.
            this.USBLevelSelection.OnPrepareDataComplete.Invoke();
        }


        private void ShowUSBPlatformSelectionOverlay()
        {
            OpenOverlay<OverlayUSBPlatformSelection>(null, this);
        }

        /// <summary>
        /// Mirrors the helper's selection state, so it must run again after every tick change.
        /// </summary>
        private void ValidateNextButton()
        {
            CreateUSBButton.interactable = this.USBLevelSelection.HasSelectedComponents;
        }

        private void OnDownloadAllButtonClick()
        {
            this.USBLevelSelection.DownloadAllComponentLevelPlans();
        }

        private void OnDeleteAllButtonClick()
        {
            this.USBLevelSelection.DeleteAllComponentLevelPlans();
        }

        /// <summary>
        /// No action is taken in this view when the error popup's back is pressed.
        /// </summary>
        private void OnErrorBackPressed()
        {
            
        }
    }
}
