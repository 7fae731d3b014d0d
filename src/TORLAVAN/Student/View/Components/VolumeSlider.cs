/*
 * A slider that mirrors its value in a text label as a whole number, the value times 11 and
 * rounded; for example, 0.3 shows 3.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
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
				// Setting value from code also refreshes the label, while Start fills it in
				// initially.
				SetValueText(value);
			}
		}

		private void SetValueText(float value)
		{
			_textNumber.text = Mathf.RoundToInt(11 * value).ToString();
		}
	}
}
