/*
 * Fills a unit pane with a preview sprite and a name and shows it as locked or unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    public class UnitPane : MonoBehaviour
    {
        [SerializeField]
        private Image previewIcon;

        [SerializeField]
        private Text unitNameField;

        [SerializeField]
        private Button button;

        [SerializeField]
        private Image lockIcon;

        [SerializeField]
        private Color colourLocked;

        [SerializeField]
        private Color colourUnlocked;

        [SerializeField]
        private Material greyscaleMaterial;

        public void Initialize(Sprite sprite, string islandName, bool isLocked )
        {
            previewIcon.sprite = sprite;
            unitNameField.text = islandName;
            // A locked pane cannot be clicked.
            button.interactable = !isLocked;
            SetLockedState( isLocked );
        }

        private void SetLockedState( bool isLocked )
        {
            // Locked panes show the lock icon and the locked text colour, and their preview gets
            // greyscaleMaterial.
            lockIcon.enabled = isLocked;
            unitNameField.color =  isLocked ? colourLocked : colourUnlocked;

            if( isLocked )
            {
                previewIcon.material = greyscaleMaterial;
            }
        }

    }
}
