/*
 * Drives a card's Animator from UI pointer events: entering or releasing fires Highlighted,
 * pressing fires Pressed and leaving fires Normal. The trigger hashes are computed once and shared
 * by all instances.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Image))]
public class CardBehaviour : MonoBehaviour, 
  IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
  /// <summary>
  /// The hashes must match the trigger parameter names in the Animator controller.
  /// </summary>
  private static readonly int pressedState = Animator.StringToHash("Pressed");
  private static readonly int normalState = Animator.StringToHash("Normal");
  private static readonly int highlighted = Animator.StringToHash("Highlighted");

  private Animator animator;

  public void Awake()
  {
    animator = GetComponent<Animator>();
  }

  /// <summary>
  /// A release returns to Highlighted, not Normal; a later exit event switches it to Normal.
  /// </summary>
  public void OnPointerUp(PointerEventData eventData)
  {
    animator.SetTrigger(highlighted);
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    animator.SetTrigger(pressedState);
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    animator.SetTrigger(normalState);
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    animator.SetTrigger(highlighted);
  }
}
