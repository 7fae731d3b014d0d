/*
 * Toggle-style button visuals. Setting IsOn stores the state and swaps the button sprite, and also
 * the icon sprite when an icon image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
	public class OnOffButton : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField] protected Image _imageButton = null;
		[SerializeField] protected Image _imageIcon = null;

		[Header("Sprites")]
		[SerializeField] Sprite _spriteButtonOn = null;
		[SerializeField] Sprite _spriteButtonOff = null;
		[SerializeField] Sprite _spriteIconOn = null;
		[SerializeField] Sprite _spriteIconOff = null;

		bool _isOn;

		/// <summary>
		/// Virtual so derived buttons can add behaviour; the sprites change only through this
		/// setter, not on construction.
		/// </summary>
		public virtual bool IsOn
		{
			get { return _isOn; }
			set
			{
				_isOn = value;
				_imageButton.sprite = _isOn ? _spriteButtonOn : _spriteButtonOff;
				// The icon is optional; a null icon image is skipped.
				if (_imageIcon != null)
					_imageIcon.sprite = _isOn ? _spriteIconOn : _spriteIconOff;
			}
		}
	}
}
