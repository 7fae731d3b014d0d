/*
 * Shows one slot per test item, each spawned from a prefab, and fills each slot with its scored
 * item once that item exists in the list. Setup keeps a reference to the item list, so UpdateTest
 * reflects any later changes to it, and the last item in the list is flagged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDTest : MonoBehaviour
    {
        [Header("Prefabs")]
        [SerializeField] RectTransform _prefabSlot;

        private List<TestSlot> slots = new List<TestSlot>();
        private List<RCF.ScoredItem> items;
        private int count;

        public void Setup(List<RCF.ScoredItem> items, int count)
        {
            this.count = count;
            this.items = items;

            // Setup appends slots without removing old ones, which is why Restart calls Wipe
            // before calling it again with the stored list and count.
            for (int i = 0; i < count; i++)
            {
                var go = Instantiate(_prefabSlot, transform, false);
                TestSlot slot = go.GetComponentInChildren<TestSlot>();
                slots.Add(slot);
            }
        }

        public void UpdateTest()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (i < items.Count)
                {
                    // Slots past the current items get null; with 5 slots and 2 items, slot 1 is
                    // flagged as the last item and slots 2 to 4 are emptied.
                    slots[i].SetItem(items[i], (i == items.Count - 1));
                }
                else
                {
                    slots[i].SetItem(null, false);
                }
            }
        }

        public void Clear()
        {

        }

        private void Wipe()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                Destroy(slots[i].gameObject);
            }
            slots.Clear();
        }

        public void Restart()
        {
            Wipe();
            Setup(items, count);
        }
    }
}
