/*
 * Shows a hardlock message with a tick or blocked icon, updates the course's stored hardlock point
 * to match, and on continue runs the optional callback carried in the HardlockVO before closing.
 * The background sprite and tint are picked once, at creation, from the display mode.
 */
using TORLAVAN.RCF;
using UnityEngine;
using UnityEngine.UI;
using UView;

using PlayerData = TORLAVAN.Model.UserProxy;
using ItemProxy = TORLAVAN.Model.ItemProxy;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.Model;
using Analytics;
using TORLAVAN.View;

namespace TORLAVAN.Student.View {
    public class OverlayHardlockMessage : AbstractTORLAVANView {

        [Header("Settings")]
        [SerializeField] private Color _tintBgOverlay;
        [SerializeField] private Color _tintBgView;

        [Header("Components")]
        [SerializeField] private Button _buttonContinue;
		[SerializeField] private Text _textMessage;
		[SerializeField] private Image _imageOverlay;
		[SerializeField] private Image _imageStatus;

        [Header("Sprites")]
		[SerializeField] private Sprite _spriteTick;
		[SerializeField] private Sprite _spriteBlocked;
        [SerializeField] private Sprite _spriteBgOverlay;
        [SerializeField] private Sprite _spriteBgView;

		private HardlockVO _vo;
		
		protected override void OnCreate()
		{
			// Listen for continue pressed
			_buttonContinue.onClick.AddListener(HandleContinuePressedEvent);

            // Picked only in OnCreate, so overlay versus full-view styling depends on the display
            // mode already set at creation.
            _imageOverlay.sprite = displayMode == ViewDisplayMode.Overlay ? _spriteBgOverlay : _spriteBgView;
            _imageOverlay.color = displayMode == ViewDisplayMode.Overlay ? _tintBgOverlay : _tintBgView;
		}

		protected override void OnShowStart(object data)
		{
			base.OnShowStart(data);

			// data must be a HardlockVO; any other type leaves _vo null and the next line throws.
			// _vo is also kept for the continue handler.
			_vo = data as HardlockVO;
            _textMessage.text = _vo.message; 
			
			//update hardlock point
			if(_vo.IsUnlocked)
			{
				// An unlocked state clears the user's hardlock point; a locked one stores this
				// lockID as the point.
				CourseProxy.instance.ClearHardlockUserPoint();
				_imageStatus.sprite = _spriteTick;
			}
			else
			{
				CourseProxy.instance.SetHardlockUserPoint(_vo.lockID);
				_imageStatus.sprite = _spriteBlocked;
			}

			// Resizes the image to whichever sprite was just assigned, since the tick and blocked
			// sprites may differ in size.
			_imageStatus.SetNativeSize();
		}

		private void HandleContinuePressedEvent()
		{
			// The callback runs before the overlay closes; with no handler, continue just closes
			// it.
			if (_vo.continueHandler != null)
			{
				_vo.continueHandler(_vo.continueData);
			}

			CloseOverlay(this);
		}
    }
}
