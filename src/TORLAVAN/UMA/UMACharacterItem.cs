/*
 * A wearable item made of a category and the slots it adds. CreateInstance builds one in memory.
 * UMACharacterRecipe.AddItem reads isBlank to enable or disable hair and hat slots.
 */
using UnityEngine;
using System;

namespace TORLAVAN.UMA
{
	[Serializable]
	public class UMACharacterItem : ScriptableObject
	{
		public bool isBlank;
		public UMAItemCategory category;
		public UMACharacterSlot[] slots;

		public static UMACharacterItem CreateInstance(UMAItemCategory category,
				UMACharacterSlot[] slots, bool isBlank = false)
		{
			UMACharacterItem item = ScriptableObject.CreateInstance<UMACharacterItem>();
			item.category = category;
			item.slots = slots;
			item.isBlank = isBlank;
			return item;
		}
	}
}
