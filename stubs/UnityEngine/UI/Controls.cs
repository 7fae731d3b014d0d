// Stand-in for Unity UI's Toggle, ToggleGroup, Slider, Scrollbar, ScrollRect and InputField: they keep their
// values and fire their events as Unity does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>The group the toggle is in (the prefab's), or null.</summary>
        public ToggleGroup group
        {
            get { return toggleGroup; }
            set { toggleGroup = value; value.toggles.Add(this); }
        }

        /// <summary>
        /// Fires onValueChanged when the value changes. In a group the one on stays on (a click on it fires
        /// onValueChanged(true) again), and one switched on first switches the others off.
        /// </summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value || group != null && !group.toggles.Exists(t => t != this && t.on);
                if (on && group != null)
                    group.toggles.FindAll(t => t != this).ForEach(t => t.isOn = false);
                onValueChanged.Invoke(on);
            }
        }

        void Flip()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Flip();
        }
    }

    /// <summary>The toggles of one group (see Toggle.isOn); as it starts, its first toggle goes on if none is.</summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        protected override void Start()
        {
            if (toggles.Count > 0 && !toggles.Exists(t => t.isOn))
                toggles[0].isOn = true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float min, max = 1f, current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get { return min; } set { min = value; Set(current); } }
        public float maxValue { get { return max; } set { max = value; Set(current); } }

        /// <summary>Clamped to minValue..maxValue; fires onValueChanged on change.</summary>
        public virtual float value { get { return current; } set { Set(value); } }

        public void SetValueWithoutNotify(float input)
        {
            current = Mathf.Clamp(input, Mathf.Min(min, max), Mathf.Max(min, max));
        }

        public float normalizedValue
        {
            get { return Mathf.InverseLerp(min, max, value); }
            set { this.value = Mathf.Lerp(min, max, value); }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(min, max), Mathf.Max(min, max));
            if (current == v)
                return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        float current;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get { return current; }
            set
            {
                value = Mathf.Clamp01(value);
                if (current == value)
                    return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>The rect moving its scrollbar along sets it without calling back (Unity updates it quietly).</summary>
        internal void SetQuietly(float v) { current = Mathf.Clamp01(v); }
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        Vector2 position;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public bool horizontal { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        /// <summary>Fires onValueChanged on change and moves the scrollbars along, as Unity does.</summary>
        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                if (position == value)
                    return;
                position = value;
                if (m_HorizontalScrollbar)
                    m_HorizontalScrollbar.SetQuietly(value.x);
                if (m_VerticalScrollbar)
                    m_VerticalScrollbar.SetQuietly(value.y);
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }

        void ScrollH(float v) { horizontalNormalizedPosition = v; }
        void ScrollV(float v) { verticalNormalizedPosition = v; }

        /// <summary>Dragging a scrollbar scrolls the rect.</summary>
        protected override void OnEnable()
        {
            if (m_HorizontalScrollbar)
                m_HorizontalScrollbar.onValueChanged.AddListener(ScrollH);
            if (m_VerticalScrollbar)
                m_VerticalScrollbar.onValueChanged.AddListener(ScrollV);
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar)
                m_HorizontalScrollbar.onValueChanged.RemoveListener(ScrollH);
            if (m_VerticalScrollbar)
                m_VerticalScrollbar.onValueChanged.RemoveListener(ScrollV);
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        int caret;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        public int caretPosition { get { return caret; } set { caret = Mathf.Clamp(value, 0, current.Length); } }

        /// <summary>Cut to characterLimit; fires onValueChanged on change.</summary>
        public string text
        {
            get { return current; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit)
                    value = value.Substring(0, characterLimit);
                if (current == value)
                    return;
                current = value;
                caret = Mathf.Min(caret, value.Length);
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Nothing reads the focus, so none is kept.</summary>
        public void ActivateInputField() { }

        /// <summary>Ends an edit (the Player's type command does); nothing listens for that.</summary>
        public void DeactivateInputField() { }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }
    }
}
