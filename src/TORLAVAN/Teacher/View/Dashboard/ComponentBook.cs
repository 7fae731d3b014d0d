/*
 * Row for one book that shows its name and can expand to fit its lessons container. Setup clears
 * the button's click handlers, so callers must add theirs afterwards, and it leaves the row
 * collapsed.
 */
using DG.Tweening;
using TORLAVAN.Teacher.Model.Data;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentBook : MonoBehaviour
    {
        public BookVO book { get; private set; }
        public Button button;

        [SerializeField]private Text _textBookName;
        [SerializeField]private RectTransform _imageArrow;
        [SerializeField]private LayoutElement _layoutElement;
        public RectTransform containerLessons;

        public void Setup(BookVO book)
        {
            this.book = book;
            
            this._textBookName.text = book.name;
            button.onClick.RemoveAllListeners();
            ToggleExpanded(false);
        }

        public void ToggleExpanded(bool expanded)
        {
            _imageArrow.localEulerAngles = new Vector3(0,0,expanded ? 90 : -90);
            // Expanded height is max(container height, 100) + 80, so a 250-high container gives
            // 330; collapsed height is always 80.
            this._layoutElement.preferredHeight = expanded ? Mathf.Max(containerLessons.rect.height, 100f) + 80f : 80f;
        }
    }
}
