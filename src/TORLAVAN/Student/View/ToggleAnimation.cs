/*
 * Mirrors a Toggle's state on an Animator through configurable on, off and instant trigger names.
 * It sets the initial state and subscribes in Awake, and detaches in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
  public class ToggleAnimation : MonoBehaviour
  {
    [SerializeField]
    Toggle toggle;

    [SerializeField]
    Animator animator;

    [SerializeField]
    string onTrigger;
    [SerializeField]
    string offTrigger;
    [SerializeField]
    string instantTrigger;

    protected void Awake()
    {
      UpdateDisplay(toggle.isOn, true);

      toggle.onValueChanged.AddListener(HandleValueChanged);
    }

    void OnDestroy()
    {
      toggle.onValueChanged.RemoveListener(HandleValueChanged);
    }

    void HandleValueChanged(bool value)
    {
      UpdateDisplay(value);
    }

    void UpdateDisplay(bool value, bool force = false)
    {
      animator.ResetTrigger(onTrigger);
      animator.ResetTrigger(offTrigger);
      // Clearing all three triggers first drops any queued by earlier changes, so only the latest
      // state is pending.
      animator.ResetTrigger(instantTrigger);

      if (force)
      {
        // Only the forced call from Awake adds the instant trigger, and it is set together with on
        // or off, not instead of them.
        animator.SetTrigger(instantTrigger);
      }
      
      if (value)
      {
        animator.SetTrigger(onTrigger);
      }
      else
      {
        animator.SetTrigger(offTrigger);
      }
    }
  }
}
