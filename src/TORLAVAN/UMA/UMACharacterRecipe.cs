/*
 * Describes a character to generate: name, skin colour, body shape, gender and a list of slots
 * tagged by item category. Adding an item replaces every slot of its category with fresh copies of
 * the item's slots. Hair and hat items switch each other's slots on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TORLAVAN.UMA.Race;

namespace TORLAVAN.UMA
{
	[Serializable]
	public class UMACharacterRecipe : ScriptableObject
	{
		public string recipeName;
		public UnityEngine.Color32 skinColour;

		public UMACharacterSlot[] slots;
		public UMADnaStandard dnaShape;
		public CharacterGender gender;

		public UMACharacterRecipe Clone()
		{
			UMACharacterRecipe newInstance = ScriptableObject.CreateInstance<UMACharacterRecipe>();
			newInstance.recipeName = this.recipeName;
			newInstance.skinColour = this.skinColour;
			// Copies the slots one by one, so changing a slot's flags on the copy leaves the
			// original's slots untouched. Each copied slot still shares its SlotData and overlay
			// objects with the original.
			newInstance.dnaShape = this.dnaShape.Clone();
			newInstance.gender = this.gender;
			newInstance.slots = new UMACharacterSlot[this.slots.Length];
			for (int c = 0, count = this.slots.Length; c < count; c++)
			{
				newInstance.slots[c] = this.slots[c].Clone();
			}
			return newInstance;
		}

		/// <summary>
		/// Gets the item slot that is in the specified slot
		/// </summary>
		/// <param name="itemCategory"></param>
		/// <returns></returns>
		public UMACharacterSlot[] GetItemCategorySlot(UMAItemCategory itemCategory)
		{
			// Returns an empty array when no slot matches.
			List<UMACharacterSlot> characterSlots = new List<UMACharacterSlot>();
			for (int c = 0; c < this.slots.Length; c++)
			{
				var slot = this.slots[c];
				if (slot.itemCategory == itemCategory)
				{
					characterSlots.Add(slot);
				}
			}

			return characterSlots.ToArray();
		}

		public void AddItem(UMACharacterItem item)
		{
			List<UMACharacterSlot> _slots = new List<UMACharacterSlot>(this.slots);

			// Walks backwards so that RemoveAt does not shift entries still to be checked. Every
			// old slot of the item's category is removed.
			int i = this.slots.Length - 1;
			for (; i >= 0; i--)
			{
				if (_slots[i].itemCategory == item.category)
				{
					_slots.RemoveAt(i);
				}
			}

			// A blank hair item enables hat slots and a real hair item disables them; hat items
			// affect hair slots the same way. The toggled slot objects are shared with _slots, so
			// the change carries into the new array.
			if (item.category == UMAItemCategory.Hair)
			{
				ToggleSlotsEnabled(UMAItemCategory.Hats, item.isBlank);
			}
			else if (item.category == UMAItemCategory.Hats)
			{
				ToggleSlotsEnabled(UMAItemCategory.Hair, item.isBlank);
			}

			var len = item.slots.Length;
			for (i = 0; i < len; i++)
			{
				// Added slots are copies, forced enabled and tagged with the item's category, so a
				// later AddItem of the same category removes them.
				var newSlot = item.slots[i].Clone();
				newSlot.enabled = true;
				newSlot.itemCategory = item.category;
				_slots.Add(newSlot);
			}

			this.slots = _slots.ToArray();
		}

		/// <summary>
		/// True only when every slot of the item has an IsEqual match in the recipe. An item with
		/// no slots is never contained.
		/// </summary>
		public bool ContainsItem(UMACharacterItem item)
		{
			if (item.slots.Length == 0)
			{
				return false;
			}
			for (int j = 0; j < item.slots.Length; j++)
			{
				UMACharacterSlot slotJ = item.slots[j];
				bool matchSlot = false;
				for (int k = 0, countK = this.slots.Length; (k < countK) && (!matchSlot); k++)
				{
					if (slotJ.IsEqual(this.slots[k]))
					{
						matchSlot = true;
					}
				}
				if (!matchSlot)
				{
					return false;
				}
			}

			return true;
		}

		public void ToggleSlotsEnabled(UMAItemCategory category, bool enabled)
		{
			for (int c = this.slots.Length - 1; c >= 0; c--)
			{
				if (slots[c].itemCategory == category)
				{
					slots[c].enabled = enabled;
				}
			}
		}
	}
}
