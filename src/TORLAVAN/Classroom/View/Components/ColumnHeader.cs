/*
 * A sortable column header that holds its sort key and whether it is selected and descending.
 * ToggleSelected is the only way to change that state, and it also recolors the label and arrow to
 * match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace TORLAVAN.Classroom.View.Components
{
    public class ColumnHeader : MonoBehaviour
    {
        public Button Button { get { return button; } }
        public string SortProperty { get { return sortProperty; } }

        public bool IsSelected { get; private set; }
        public bool IsDescending { get; private set; }

        [SerializeField]
        [FormerlySerializedAs("_textHeader")]
        private Text textHeader;

        [SerializeField]
        [FormerlySerializedAs("_imageArrow")]
        private Image imageArrow;

        [SerializeField]
        [FormerlySerializedAs("_button")]
        private Button button;

        [SerializeField]
        [FormerlySerializedAs("_sortProperty")]
        private string sortProperty;
        
        [SerializeField]
        [FormerlySerializedAs("_colorOn")]
        Color32 colorOn = new Color32(95, 82, 76, 255);

        [SerializeField]
        [FormerlySerializedAs("_colorOff")]
        Color32 colorOff = new Color32(126, 191, 83, 255);

        public void ToggleSelected(bool selected, bool descending)
        {
            IsSelected = selected;
            IsDescending = descending;

            // Selection only changes color here; direction is shown solely by the arrow's flip
            // below.
            textHeader.color = IsSelected ? colorOn : colorOff;

            imageArrow.color = IsSelected ? colorOn : colorOff;

            // A y scale of -1 mirrors the arrow vertically for descending order, and 1 restores
            // it, whether or not the header is selected.
            imageArrow.transform.localScale = new Vector3(1, descending ? -1 : 1, 1);
        }
    }
}
