/*
 * Tracks the level-plan rows built by the level-selection overlay and answers its questions about
 * them: whether any row is selected, which subscriptions are selected and whether their estimated
 * content fits on the chosen drive. components maps each subscription to its row, while
 * sortedComponents keys rows by bundle name so UpdateSortedComponents can order them on screen.
 * SetupContent must run before HasEnoughDiskSpace because it sets ContentSize, and it also stores
 * the file list, the subscriptions and the zip flag in USBSettingsProxy.
 */
using System;
using System.Collections.Generic;
using TORLAVAN.Core;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.USB;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class USBLevelSelection
    {
        /// <summary>
        /// Plain delegate fields that stay null until subscribed; calling Invoke on a null one
        /// throws, so the owner subscribes before anything calls them.
        /// </summary>
        public Action OnPrepareDataComplete;
        public Action OnSetupLevelPlansComplete;
        
        private readonly Dictionary<SubscriptionVO, ComponentLevelPlan> components;
        private readonly SortedDictionary<string, ComponentLevelPlan> sortedComponents;
        
        public USBLevelSelection()
        {
            this.components = new Dictionary<SubscriptionVO, ComponentLevelPlan>();
            this.sortedComponents = new SortedDictionary<string, ComponentLevelPlan>();
        }

        /// <summary>
        /// Queries the selected drive on every call; nothing is cached.
        /// </summary>
        public long GetUSBAvailableSpace()
        {
            return USBDevice.GetAvailableSize(USBSettingsProxy.instance.SelectedDrive.Path);
        }

        public bool HasSelectedComponents
        {
            get
            {
                foreach (KeyValuePair<SubscriptionVO, ComponentLevelPlan> component in this.components)
                {
                    if (component.Value.Selected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public long ContentSize { get; private set; }

        public bool HasEnoughDiskSpace
        {
            get
            {
                // The comparison is strict: with ContentSize 500 and exactly 500 bytes available
                // the result is false.
                return this.ContentSize < this.GetUSBAvailableSpace();
            }
        }

        public void DownloadAllComponentLevelPlans()
        {
            foreach(KeyValuePair<SubscriptionVO, ComponentLevelPlan> component in this.components)
            {
                component.Value.Download();
            }
        }

        public void DeleteAllComponentLevelPlans()
        {
            foreach (KeyValuePair<SubscriptionVO, ComponentLevelPlan> component in this.components)
            {
                component.Value.DeleteImmediately();
            }
        }

        public void UpdateSortedComponents()
        {
            // Gives the sorted rows sibling indexes 0 to k-1 in key order. Rows left out of the
            // sorted map, because their bundle name was null or repeated, end up after them.
            int index = 0;
            foreach(KeyValuePair<string, ComponentLevelPlan> component in this.sortedComponents)
            {
                component.Value.transform.SetSiblingIndex(index);
                index++;
            }
        }

        public void AddToComponent(SubscriptionVO subscription, ComponentLevelPlan componentLevel)
        {
            // Dictionary.Add throws if the same subscription is added twice.
            this.components.Add(subscription, componentLevel);
        }

        public void AddToSortedComponent(string bundleName, ComponentLevelPlan componentLevel)
        {
            // Keeps only the first row for each bundle name, since SortedDictionary keys must be
            // unique and cannot be null.
            if (bundleName == null || this.sortedComponents.ContainsKey(bundleName))
            {
                return;
            }

            this.sortedComponents.Add(bundleName, componentLevel);
        }

        /// <summary>
        /// The order of the result follows the dictionary's enumeration, not the on-screen order.
        /// </summary>
        public List<SubscriptionVO> GetSelectedSubscriptions()
        {
            List<SubscriptionVO> selected = new List<SubscriptionVO>();

            foreach (KeyValuePair<SubscriptionVO, ComponentLevelPlan> component in this.components)
            {
                if (component.Value.Selected)
                {
                    selected.Add(component.Key);
                }
            }

            return selected;
        }

        public void SetupContent(List<SubscriptionVO> subscriptionsToStore)
        {
            // The file list is stored before EstimateContentSize reads it back from
            // USBSettingsProxy.
            USBSettingsProxy.instance.FileList = USBManager.GatherFilesFromSubscriptions(subscriptionsToStore);
            USBSettingsProxy.instance.SelectedSubscriptions = subscriptionsToStore;

            // Compress content.
            USBSettingsProxy.instance.ZipContent = true;
            this.ContentSize = USBManager.EstimateContentSize(USBSettingsProxy.instance.FileList);
        }
    }
}
