/*
 * Slider that shows its 0–1 value as a whole number from 0 to 11, rounded: 0.3 gives 3.3 and shows
 * 3, and 1 shows 11. The label refreshes whenever the value is set through this property.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class VolumeSlider : Slider
    {
        [SerializeField]
        private Text _textNumber;

        protected override void Start()
        {
            base.Start();

            SetValueText(value);
        }

        public override float value
        {
            get
            {
                return base.value;
            }
            set
            {
                base.value = value;
                SetValueText(value);
            }
        }

        private void SetValueText(float value)
        {
            _textNumber.text = Mathf.RoundToInt(value * 11).ToString();
        }
    }
}
