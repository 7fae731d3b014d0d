/*
 * A toggle-backed filter chip. Each toggle change sets the background to white when on and clear
 * when off, and raises onFilterToggled with FilterType and the new state. Start widens the chip to
 * fit its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components {
    public class FilterButton : MonoBehaviour {
        public event System.Action<string, bool> onFilterToggled = delegate { };

        [SerializeField]
        private Toggle toggle = null;
        private Image img;

        public Toggle Toggle => toggle;

        public string FilterType { get; set; }

        protected void OnEnable() {
            toggle.onValueChanged.AddListener(OnValueChanged);
            // Fetched in OnEnable, so the image is available before any value change after the
            // chip is enabled.
            img = GetComponent<Image>();
        }

        // Start is called before the first frame update
        protected void Start() {
            // Adjust to the text size
            RectTransform rt = GetComponent<RectTransform>();
            Vector2 baseSize = rt.sizeDelta;
            // Width is the text child's width plus 20; for example, text 80 wide gives a 100-wide
            // chip.
            baseSize.x = GetComponentInChildren<ContentSizeFitter>().GetComponent<RectTransform>().rect.width + 20;
            rt.sizeDelta = baseSize;
        }

        protected void OnDisable() {
            toggle.onValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnValueChanged(bool value) {
            img.color = value ? Color.white : Color.clear;
            // FilterType must be set by the owner first, otherwise listeners receive null.
            onFilterToggled(FilterType, value);
        }
    }
}
