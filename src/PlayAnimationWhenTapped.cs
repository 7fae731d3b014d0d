using System;
using UnityEngine;

/// This script is for props that is used to play animation on touch
public class PlayAnimationWhenTapped : MonoBehaviour
{
    private Animator animator;

    private readonly int TAP_HASH = Animator.StringToHash("Tap");

    public event Action onPropWasTapped = () => { };

    /// <summary>
    /// Level time at which the next tap is accepted again. The value 0 lets the first tap through.
    /// </summary>
    private float clicktime = 0f;

    [SerializeField]
    private float cooldown = 2f;

    public void Initialize(Animator animator)
    {
        this.animator = animator;
    }

    public void Tap()
    {
        OnClickedEvent();
    }

    protected void OnClickedEvent()
    {
        // If the animation is on cooldown, skip execution.
        if (Time.timeSinceLevelLoad < clicktime)
        {
            return;
        }

        // Find animator on game object, if undefined.
        if (animator == null)
        {
            // Falls back to the first Animator on this object or its children when Initialize was
            // not called.
            Transform root = GetComponent<Transform>();
            animator = root.gameObject.GetComponentInChildren<Animator>();
        }

        // If animator is defined, trigger animation with cooldown.
        if (animator != null)
        {
            animator.SetTrigger(TAP_HASH);
            // With the default 2 s cooldown, a tap at 5 s blocks taps until 7 s. A tap without an
            // animator starts no cooldown and raises no event.
            clicktime = Time.timeSinceLevelLoad + cooldown;

            // Call prop waving animation.
            onPropWasTapped.Invoke();
        }
    }
}
