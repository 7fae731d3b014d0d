/*
 * A Toggle subclass that slides a knob image and fills a background image to mirror isOn. It snaps
 * to the new state on Start and outside play mode, and tweens over 0.2 s during play.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
  public class SlideToggleButton : Toggle
  {
    [SerializeField]
    private Image _imageOnBackground;
    [SerializeField]
    private Image _imageButton;

    protected override void Start()
    {
      base.Start();

      onValueChanged.AddListener( HandleValueChanged );

      // Forced so the initial state appears at once instead of animating in.
      UpdateDisplay( isOn, true );
    }

    void HandleValueChanged( bool value )
    {
      UpdateDisplay( value );
    }

    private void UpdateDisplay( bool value, bool force = false )
    {
      var pos = _imageButton.rectTransform.anchoredPosition;
      // The knob sits at x = 31 when on and at -31 when off.
      pos.x = value ? 31 : -31;

      if ( force || !Application.isPlaying )
      {
        _imageButton.rectTransform.anchoredPosition = pos;
        _imageOnBackground.fillAmount = value ? 1 : 0;
      }
      else
      {
        DOTween.Kill( _imageOnBackground );
        DOTween.To( () => _imageOnBackground.fillAmount, x => _imageOnBackground.fillAmount = x, value ? 1 : 0, 0.2f ).SetEase( Ease.OutQuad );

        // Kills any running knob tween so a quick second toggle starts from the knob's current
        // position.
        DOTween.Kill( _imageButton.rectTransform );
        _imageButton.rectTransform.DOAnchorPos( pos, 0.2f ).SetEase( Ease.OutQuad );
      }
    }
  }
}
