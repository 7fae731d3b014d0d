/*
 * Shows a floating score number that plays a Plus or Minus animation, then tweens to a target and
 * destroys itself on arrival.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
  public class ScoreCircle : MonoBehaviour
  {
    [Header( "Settings" )]
    [SerializeField] float _tweenTime = 1f;
    [SerializeField] float _tweenDelayTime = 0.3f;

    [Header( "Components" )]
    [SerializeField] Text _text;
    [SerializeField] Animator _animator;

    public Animator animator { get { return _animator; } }

    public void Setup( int amount, int dir )
    {
      _text.text = Mathf.Abs( amount ).ToString();

      // A dir of zero or below plays Minus, and the text always shows the magnitude, so -5 reads
      // 5.
      animator.Play( dir > 0 ? "Plus" : "Minus" );
    }

    public float MoveTo( Vector3 tweenTargetPosition )
    {
      transform.DOMove( tweenTargetPosition, _tweenTime ).SetEase( Ease.InSine ).OnComplete( HandleTweenComplete ).SetDelay( _tweenDelayTime );
      // Returns the total time until the object is destroyed, 1.3 s with the defaults, so callers
      // can wait on it.
      return _tweenTime + _tweenDelayTime;
    }

    void HandleTweenComplete()
    {
      Destroy( gameObject );
    }
  }
}
