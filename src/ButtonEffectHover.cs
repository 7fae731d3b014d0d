/*
 * Replaces the base button's enter behavior with a sprite swap and white text. Leaving, pressing
 * and releasing still use the base handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

    public class ButtonEffectHover : ButtonEffect
    {
        [SerializeField] private Sprite hoverSprite;
        [SerializeField]private bool hoverTextChange=true;
        public override void OnPointerEnter(PointerEventData eventData)
        {
            
            bgImage.sprite = hoverSprite;
            if (textColorChange&&hoverTextChange)
                _text.color = Color.white;
        }
    }
