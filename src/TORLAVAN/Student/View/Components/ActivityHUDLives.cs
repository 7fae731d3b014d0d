/*
 * Builds a row of life slots from a prefab under a spawn root and lights them from a life count.
 * Initialize must run before UpdateLives or Restart, since both only walk the slots it created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDLives : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private GameObject lifePrefab;
        [SerializeField] private Transform spawnRoot;

        private List<ActivityHUDLiveBox> liveBoxes = new List<ActivityHUDLiveBox>();

        public void Initialize(int maxLives)
        {
            // Slots from any earlier call are destroyed first, so calling Initialize again
            // replaces the row instead of adding to it; a maxLives of zero or less leaves it
            // empty.
            for (int i = 0; i < liveBoxes.Count; i++)
            {
                Destroy(liveBoxes[i].gameObject);
            }
            liveBoxes.Clear();

            for (int i = 0; i < maxLives; i++)
            {
                var liveBox = Instantiate(lifePrefab, spawnRoot).GetComponent<ActivityHUDLiveBox>();
                liveBoxes.Add(liveBox);
            }
        }

        public void UpdateLives(int lives)
        {
            for (int i = 0; i < liveBoxes.Count; i++)
            {
                // Slots stay lit from the end of the list: with 3 slots and lives = 1, only index
                // 2 is alive (1 > 0), while indexes 0 and 1 (1 > 1, 1 > 2) show as lost.
                liveBoxes[i].SetAlive((lives > (liveBoxes.Count - i - 1)));
            }
        }

        public void Clear()
        {

        }

        public void Restart()
        {
            for (int i = 0; i < liveBoxes.Count; i++)
            {
                liveBoxes[i].Restart();
            }
        }
    }
}
