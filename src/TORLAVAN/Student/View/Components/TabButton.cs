/*
 * Profile tab button. Setting IsOn swaps the tab and icon sprites, resizes both images to their
 * sprites and shifts them vertically. It also opens or closes the linked profile content. Awake
 * caches the Button and both RectTransforms, so IsOn must not be set before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{

	[RequireComponent(typeof(Button))]
	public class TabButton : MonoBehaviour
	{
		/// <summary>
		/// Vertical anchored offsets: a selected tab sits at y 0 with its icon at 5; an unselected
		/// tab drops to 3 with its icon at 2.
		/// </summary>
		private const float kIconOffsetOff			= 2f;
		private const float kIconOffsetOn			= 5f;
		private const float kTabOffsetOff			= 3f;
		private const float kTabOffsetOn			= 0f;

		[Header("Components")]
		[SerializeField] Image _imageTab = null;
		[SerializeField] Image _imageIcon = null;
		[SerializeField] AbstractProfileContent _content = null;

		[Header("Sprites")]
		[SerializeField] Sprite _spriteTabOn = null;
		[SerializeField] Sprite _spriteTabOff = null;
		[SerializeField] Sprite _spriteIconOn = null;
		[SerializeField] Sprite _spriteIconOff = null;

		bool _isOn;
		RectTransform _transformTab;
		RectTransform _transformIcon;

        public Button button { get; private set; }
		public AbstractProfileContent content { get { return _content; } }

        protected void Awake()
        {
            button = GetComponent<Button>();
            _isOn = false;
            _transformTab = _imageTab.GetComponent<RectTransform>();
            _transformIcon = _imageIcon.GetComponent<RectTransform>();
        }

        public bool IsOn
		{
			get { return _isOn; }
			set
			{
				_isOn = value;
				_imageTab.sprite = _isOn ? _spriteTabOn : _spriteTabOff;
				_imageIcon.sprite = _isOn ? _spriteIconOn : _spriteIconOff;

				// Native size is applied after the sprite swap because on and off sprites may
				// differ in size.
				_imageTab.SetNativeSize();
				_imageIcon.SetNativeSize();

				// Only the y coordinate changes; x keeps its current value.
				Vector2 anchor = _transformTab.anchoredPosition;
				anchor.y = _isOn ? kTabOffsetOn : kTabOffsetOff;
				_transformTab.anchoredPosition = anchor;
				anchor = _transformIcon.anchoredPosition;
				anchor.y = _isOn ? kIconOffsetOn : kIconOffsetOff;
				_transformIcon.anchoredPosition = anchor;

				if(content != null)
				{
					if (_isOn)
					{
						// The content is activated before Show and hidden before deactivation, so
						// both calls run while its object is active.
						content.gameObject.SetActive(true);	
						content.Show();
					}
					else
					{
						content.Hide();
						content.gameObject.SetActive(false);
					}
				}
			}
		}

	}
}
