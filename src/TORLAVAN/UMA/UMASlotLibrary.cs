/*
 * A slot library that keeps slotAssets, a list of asset entries, plus a dictionary from hashed
 * asset name to entry. The dictionary is created lazily and rebuilt from the list. Instantiating a
 * slot looks the hash up, loads SlotData from Resources by the entry's path, and works on a
 * duplicate, copying bone weights from its renderer's shared mesh when a renderer is set. The
 * public overloads throw UMAResourceNotFoundException when no slot results. AddSlot keeps the list
 * and the dictionary in step.
 */
using System.Collections.Generic;
using UMA;
using UnityEngine;

namespace TORLAVAN.UMA
{
    public class UMASlotLibrary : SlotLibraryBase
    {
        //These properties are all runtime initialized. They shouldn't show in the UI
        private Dictionary<int, UMAAssetDependency> _slotDictionary;

        /// <summary>
        /// Builds the dictionary when the component wakes, so lookups have data before the first
        /// instantiation.
        /// </summary>
        void Awake()
        {
            ValidateDictionary();
        }

        /// <summary>
        /// When the dictionary starts null, ValidateDictionary creates it and calls back here. That
        /// nested call returns from its own check straight away, because the field is already
        /// assigned.
        /// </summary>
        public override void UpdateDictionary()
        {
            ValidateDictionary();
            _slotDictionary.Clear();
            for (int i = 0, count = slotAssets.Count; i < count; i++)
            {
                var asset = slotAssets[i];
                if (asset != null)
                {
                    var hashAssetName = UMASkeleton.StringToHash(asset.assetName);
                    // The first entry with a given name hash wins. Example: matching entries at
                    // indices 2 and 5 leave index 2 in the dictionary, and only it gets a listID.
                    // Null entries are skipped.
                    if (!_slotDictionary.ContainsKey(hashAssetName))
                    {
                        asset.listID = i;
                        _slotDictionary.Add(hashAssetName, asset);
                    }
                }
            }
        }

        public override void ValidateDictionary()
        {
            if (_slotDictionary == null)
            {
                _slotDictionary = new Dictionary<int, UMAAssetDependency>();
                UpdateDictionary();
            }
        }

        public UMAAssetDependency CreateAsset(SlotData data)
        {
            return null;
        }

        /// <summary>
        /// If the hash is known, the first list entry whose assetName equals the slot name is
        /// replaced in both the list and the dictionary. If no entry matches by name, nothing
        /// changes. An unknown hash appends a new entry.
        /// </summary>
        public override void AddSlot(SlotData slot)
        {
            ValidateDictionary();
            var hashedSlotName = UMASkeleton.StringToHash(slot.slotName);
            int i = 0;
            int slotAssetsCount = slotAssets.Count;
            if (_slotDictionary.ContainsKey(hashedSlotName))
            {
                for (; i < slotAssetsCount; i++)
                {
                    if (slotAssets[i] != null && slotAssets[i].assetName == slot.slotName)
                    {
                        var dependency = CreateAsset(slot);
                        slotAssets[i] = dependency;
                        _slotDictionary[hashedSlotName] = dependency;
                        return;
                    }
                }
            }
            else
            {
                var dependency = CreateAsset(slot);
                slotAssets.Add(dependency);
                _slotDictionary[hashedSlotName] = dependency;
            }
        }

        /// <summary>
        /// Looks up by hashed name and throws instead of returning null, so callers never receive a
        /// missing slot.
        /// </summary>
        public override SlotData InstantiateSlot(string name)
        {
            var createdSlot = Internal_InstantiateSlot(UMASkeleton.StringToHash(name));
            if (createdSlot == null)
            {
                throw new UMAResourceNotFoundException("SlotLibrary: Unable to find: " + name);
            }
            return createdSlot;
        }

        public override SlotData InstantiateSlot(int nameHash)
        {
            var createdSlot = Internal_InstantiateSlot(nameHash);
            if (createdSlot == null)
            {
                throw new UMAResourceNotFoundException("SlotLibrary: Unable to find hash: " + nameHash);
            }
            return createdSlot;
        }

        /// <summary>
        /// Same lookup as the name overload, then attaches the given overlay list to the new slot.
        /// </summary>
        public override SlotData InstantiateSlot(string name, List<OverlayData> overlayList)
        {
            var createdSlot = Internal_InstantiateSlot(UMASkeleton.StringToHash(name));
            if (createdSlot == null)
            {
                throw new UMAResourceNotFoundException("SlotLibrary: Unable to find: " + name);
            }
            createdSlot.SetOverlayList(overlayList);
            return createdSlot;
        }

        public override SlotData InstantiateSlot(int nameHash, List<OverlayData> overlayList)
        {
            var createdSlot = Internal_InstantiateSlot(nameHash);
            if (createdSlot == null)
            {
                throw new UMAResourceNotFoundException("SlotLibrary: Unable to find hash: " + nameHash);
            }
            createdSlot.SetOverlayList(overlayList);
            return createdSlot;
        }

        /// <summary>
        /// Returns null when the hash is absent or Resources.Load finds nothing at the entry's
        /// path. Otherwise it works on the result of Duplicate rather than the loaded asset itself.
        /// </summary>
        private SlotData Internal_InstantiateSlot(int nameHash)
        {
            ValidateDictionary();
            UMAAssetDependency dependency;
            if (_slotDictionary.TryGetValue(nameHash, out dependency))
            {
                var target = Resources.Load<SlotData>(dependency.assetResourcePath);
                if (target == null)
                {
                    return null;
                }
                target = target.Duplicate();
                if (target.meshRenderer != null)
                {
                    target.boneWeights = target.meshRenderer.sharedMesh.boneWeights;
                }
                if (target != null)
                {
                    return target;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an array copy of the list, including any null entries.
        /// </summary>
        public UMAAssetDependency[] GetAllSlots()
        {
            return slotAssets.ToArray();
        }

        /// <summary>
        /// An entry's index here is the listID that UpdateDictionary assigns.
        /// </summary>
        public List<UMAAssetDependency> slotAssets = new List<UMAAssetDependency>();
    }//end UMASlotLibrary class
}
