/*
 * Skin tone picker with separate toggle sets for human and monster avatars, chosen by the UMA type
 * the item proxy currently holds. Initialize shows the matching section and, for humans, turns on
 * the toggles whose tone matches the recipe's skin colour. While the component is enabled, human
 * toggles raise SkinToneChangedEvent with their tone, and monster toggles raise
 * MonsterSkinToneChangedEvent with their list index. Only switching a toggle on raises anything.
 * OnEnable and OnDisable read the UMA type separately, so the same type must hold across both.
 */
namespace TORLAVAN.Student.View.Components
{
    using System;
    using System.Collections.Generic;
    using TORLAVAN.Content;
    using TORLAVAN.Model;
    using UMA;
    using UnityEngine;
    using UnityEngine.UI;

    public class SkinToneEditor : MonoBehaviour
    {
        /// <summary>
        /// Serializable so toggle and tone pairs can be set in the Inspector; the struct is
        /// read-only at runtime.
        /// </summary>
        [Serializable]
        public struct Toggle2Color
        {
            [SerializeField]
            private Toggle toggle;
            [SerializeField]
            private SkinTone skinTone;

            public Toggle Toggle => toggle;
            public SkinTone SkinTone => skinTone;
        }

        public event Action<SkinTone> SkinToneChangedEvent = delegate { };
        public event Action<int> MonsterSkinToneChangedEvent = delegate { };

        #region Exposed Variables
        [SerializeField]
        private GameObject skinToneRootRoot             = default;
        [SerializeField]
        private GameObject skinToneRoot                 = default;
        [Header("Components")]
        [SerializeField]
        private List<Toggle2Color> toggleSets           = new List<Toggle2Color>();
        
        [SerializeField]
        private GameObject skinToneRootMonsters         = default;
        [Header("Monster")]
        [SerializeField]
        private List<Toggle2Color> toggleSetsMonsters   = new List<Toggle2Color>();
        #endregion

        #region Public Functions
        public void Initialize(IAvatarEditor avatarEditor)
        {
            Color32 color = avatarEditor.WorkingRecipe.skinColour;

            if (ItemProxy.instance.CurrentUMAType == UMAType.Monster)
            {
                skinToneRoot.SetActive(false);
                // Without a monster section the outer root is hidden, so no skin tone UI shows for
                // monsters.
                if (skinToneRootMonsters != null)
                {
                    skinToneRootMonsters.SetActive(true);
                }
                else
                {
                    skinToneRootRoot.SetActive(false);
                }
                
                return;
            }
            
            if (skinToneRootMonsters != null)
            {
                skinToneRootMonsters.SetActive(false);
            }
            
            skinToneRoot.SetActive(true);
            
            foreach(Toggle2Color toggleSet in toggleSets)
            {
                // More than one toggle can end up on if several tones match. No flag guards these
                // writes, so toggles changed while the component is enabled raise
                // SkinToneChangedEvent here.
                toggleSet.Toggle.isOn = toggleSet.SkinTone.IsSameColor(color);
            }
        }
        #endregion

        #region Private MonoBehaviour Functions
        protected void OnEnable()
        {
            if (ItemProxy.instance.CurrentUMAType == UMAType.Monster)
            {
                if (skinToneRootMonsters != null)
                {
                    for (int i = 0; i < toggleSetsMonsters.Count; i++)
                    {
                        Toggle2Color toggleSet = toggleSetsMonsters[i];
                        // The index is looked up at click time with IndexOf, which compares the
                        // struct's fields, so a duplicated toggle and tone pair reports its first
                        // position.
                        toggleSet.Toggle.onValueChanged.AddListener((bool isOn) => { OnToggleToggledMonster(isOn, toggleSetsMonsters.IndexOf(toggleSet)); });
                    }
                }
                return;
            }
            
            foreach (Toggle2Color toggleSet in toggleSets)
            {
                toggleSet.Toggle.onValueChanged.AddListener((bool isOn) => { OnToggleToggled(isOn, toggleSet.SkinTone); });
            }
        }

        protected void OnDisable()
        {
            // The null-conditional handles a proxy that is already gone: null compares unequal to
            // Monster, so the human toggles are cleared.
            if (ItemProxy.instance?.CurrentUMAType == UMAType.Monster)
            {
                foreach (Toggle2Color toggleSet in toggleSetsMonsters)
                {
                    toggleSet.Toggle.onValueChanged.RemoveAllListeners();
                }
            }
            else
            {
                foreach (Toggle2Color toggleSet in toggleSets)
                {
                    toggleSet.Toggle.onValueChanged.RemoveAllListeners();
                }
            }
        }
        #endregion

        #region Private Functions
        private void OnToggleToggledMonster(bool isOn, int index)
        {
            if (isOn)
            {
                MonsterSkinToneChangedEvent(index);
            }
        }
        private void OnToggleToggled(bool isOn, SkinTone skinTone)
        {
            if(isOn)
            {
                SkinToneChangedEvent(skinTone);
            }
        }
        #endregion
    }
}
