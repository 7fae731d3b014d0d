/*
 * Displays one avatar shop item. Setup stores the asset and character item, fills the icon and
 * cost text, then passes the status to RefreshStatus, which records OwnStatus and drives the
 * animator. The three Is/Can properties read only OwnStatus. They therefore reflect the last
 * status passed in, even one passed while the pane was inactive.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using TORLAVAN.Model;
using TORLAVAN.Student.Model;
using TORLAVAN.UMA;
using TORLAVAN.Content;

using UnityEngine.EventSystems;

namespace TORLAVAN.Student.View.Components
{
	public class AvatarItemPane : MonoBehaviour
	{
		public TORLAVAN.Model.ItemOwnStatus OwnStatus;

        [Header("Components")]
        [SerializeField]
        private CanvasGroup canvasGroup;
		[SerializeField]
		Button _button;
		[SerializeField]
		Image itemIcon;
		[SerializeField]
		Text makePointsField;
		[SerializeField]
		Animator animator;

		public Button button { get { return _button; } }

		public AvatarItemAsset ItemAsset { get; private set; }
		public UMACharacterItem CharacterItem { get; private set; }
		
		public bool IsItemOwned { get { return OwnStatus == ItemOwnStatus.Owned; } }
		public bool IsItemEquipped { get { return  OwnStatus == ItemOwnStatus.Equipped; } }
		public bool CanItemBeBought { get { return OwnStatus == ItemOwnStatus.CanPurchase; } }

		public void Setup(AvatarItemAsset itemAsset, UMACharacterItem characterItem, Sprite itemSprite, int cost, ItemOwnStatus status)
		{
			this.ItemAsset = itemAsset;
			this.CharacterItem = characterItem;

			itemIcon.sprite = itemSprite;
			// "n0" formats with group separators and no decimals, so 1234 shows as 1,234 under an
			// English culture.
			makePointsField.text = cost.ToString("n0");

			RefreshStatus(status);
		}

        public void MakeDummy()
        {
            // Alpha 0 hides the pane while it keeps its layout slot, and with the button disabled
            // it cannot be clicked.
            this.canvasGroup.alpha = 0;
            this.button.interactable = false;
        }

		public void RefreshStatus(ItemOwnStatus status)
		{
			this.OwnStatus = status;

			// Animator triggers are skipped while the pane is inactive in the hierarchy, but the
			// status above is still stored.
			if (!gameObject.activeInHierarchy) return;

			switch (status)
			{
				case ItemOwnStatus.Equipped:
					animator.SetTrigger( "equipped" );
					break;
				case ItemOwnStatus.Owned:
					animator.SetTrigger( "owned" );
					break;
				case ItemOwnStatus.CannotPurchase:
					animator.SetTrigger( "cannotpurchase" );
					break;
				// CanPurchase and any other unlisted status fall through to here and play idle.
				default:
					animator.SetTrigger( "idle" );
					break;
			}
		}
	}
}
