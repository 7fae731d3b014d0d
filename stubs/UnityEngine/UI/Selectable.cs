// Stand-in for Unity UI's Selectable, ColorBlock and Button: interactable state, selection through
// the EventSystem, and clicks that invoke onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };

        public virtual bool IsInteractable()
        {
            // Only this flag counts in this stub; Unity's Selectable also returns false when a
            // parent CanvasGroup blocks interaction.
            return interactable;
        }

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnUp()
        {
            return FindSelectable(Vector3.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return FindSelectable(Vector3.down);
        }

        /// <summary>Unity's automatic navigation: the nearest active, interactable Selectable that way.</summary>
        Selectable FindSelectable(Vector3 dir)
        {
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in FindObjectsOfType<Selectable>())
            {
                Vector3 d = s.transform.position - transform.position;
                float along = Vector3.Dot(dir, d);
                if (s == this || !s.IsActive() || !s.IsInteractable() || along <= 0f)
                    continue;
                float score = along / d.sqrMagnitude;
                if (score > bestScore)
                {
                    best = s;
                    bestScore = score;
                }
            }
            return best;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable())
                eventData.eventSystem?.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// These bodies are empty in this stub; Unity's versions track the pointer and selection
        /// state and update the colour transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }

        /// <summary>
        /// Any pointer button clicks here; Unity's Button ignores clicks that are not the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }
    }
}
