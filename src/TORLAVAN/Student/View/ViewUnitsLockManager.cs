/*
 * Marks locked units on the island map with a projector object and switches the play button
 * between locked and unlocked looks for the selected unit. Lock state comes from
 * StudentProgressProxy, and the button starts out unlocked in Awake.
 */
using TORLAVAN.RCF;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    public class ViewUnitsLockManager : MonoBehaviour
    {
        [SerializeField] Button playButton = default;

        [Header("Unlocked Elements")]
        [SerializeField] Image backgroundUnlocked = default;
        [SerializeField] Image iconUnlocked = default;

        [Header("Locked Elements")]
        [SerializeField] Image backgroundLocked = default;
        [SerializeField] Image iconLocked = default;

        [SerializeField] GameObject projectorPrefab = default;


        private void Awake()
        {
            SetLockState(false);
        }

            public void Initialize(List<Islands.UnitArea> islands)
        {
            foreach (Islands.UnitArea unitArea in islands)
            {
                var unit = unitArea.Unit;
                if (StudentProgressProxy.instance.IsUnitLocked(unit))
                {
                    // Each locked unit gets its own projector as a child of the unit area, placed
                    // at the area's local origin.
                    var projector = Instantiate(projectorPrefab, unitArea.transform);
                    projector.transform.localPosition = Vector3.zero;
                }
            }
        }

        public void HandlePlayButtonState(Islands.UnitArea area)
        {
            // Called with the area whose unit is selected; the button follows that unit's lock
            // state.
            SetLockState(StudentProgressProxy.instance.IsUnitLocked(area.Unit));
        }
        /// <summary>
        /// Exactly one of the two image pairs is enabled, and the play button is interactable only
        /// when unlocked.
        /// </summary>
        private void SetLockState(bool locked)
        {
            backgroundUnlocked.enabled = !locked;
            iconUnlocked.enabled = !locked;

            backgroundLocked.enabled = locked;
            iconLocked.enabled = locked;

            playButton.interactable = !locked;
        }
    }
}
