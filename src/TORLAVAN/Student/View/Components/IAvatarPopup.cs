namespace TORLAVAN.Student.View.Components
{
    using System;
    using TORLAVAN.Content;
    using UnityEngine;

    /// <summary>
    /// A popup of the avatar item shop that asks about one item.
    /// </summary>
    public interface IAvatarPopup
    {
        /// <summary>
        /// True when the user confirmed.
        /// </summary>
        event Action<bool> PopupResultEvent;

        void Setup(AvatarItemAsset itemAsset, Sprite itemSprite, int cost);

        void Hide();
    }
}
