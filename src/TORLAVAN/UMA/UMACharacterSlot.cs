/*
 * Pairs UMA slot data with its overlays and an item category. Two slots are equal when their slot
 * names match and their overlay names match in the same order.
 */
using UnityEngine;
using System;

namespace TORLAVAN.UMA
{
	// A UMA slot that has overlays
	[Serializable]
	public class UMACharacterSlot
	{
		[HideInInspector] public bool enabled = true;
		public UMAItemCategory itemCategory;
		public global::UMA.SlotData data;
		public UMACharacterOverlay[] overlays;

		public bool IsEqual(UMACharacterSlot slot)
		{
			if (this.data.slotName == slot.data.slotName)
			{
				if (this.overlays.Length == slot.overlays.Length)
				{
					for (int c = 0, count = this.overlays.Length; c < count; c++)
					{
						if (this.overlays[c].overlay.overlayName != slot.overlays[c].overlay.overlayName)
						{
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The copy shares the same SlotData and overlay objects; only the overlays array is new,
		/// so replacing an entry in one array leaves the other unchanged.
		/// </summary>
		public UMACharacterSlot Clone()
		{
			UMACharacterSlot newSlot = new UMACharacterSlot();
			newSlot.enabled = this.enabled;
			newSlot.itemCategory = this.itemCategory;
			newSlot.data = this.data;
			newSlot.overlays = new UMACharacterOverlay[this.overlays.Length];
			Array.Copy(this.overlays, newSlot.overlays, this.overlays.Length);
			return newSlot;
		}
	}
}
