/*
 * Avatar item content asset holding a price tier, tags, and references to its preview sprite and
 * UMA item.
 */
namespace TORLAVAN.Content
{
	using System;
	using TORLAVAN.UMA;
	using UnityEngine;
	using UnityEngine.Serialization;
	
	[CreateAssetMenu( menuName = "Content/Items/Avatar Item")]
	public class AvatarItemAsset : AbstractContentAsset
	{
		/// <summary>
		/// The values are not consecutive. CostFactor returns the raw number, so tier3 gives 30 and
		/// tier4 gives 50.
		/// </summary>
		public enum ItemTier
		{
			 free  = 0,
			 tier1 = 10,
			 tier2 = 20,
			 tier3 = 30,
			 tier4 = 50,
		}
		
		public enum ItemTag
		{
			Accessory = 0,
			Ears = 1,
			Face = 2,
			FacialHair = 3,
			Female = 4,
			Glasses = 5,
			Hair = 6,
			Hands = 7,
			Hats = 8,
			Legs = 9,
			Male = 10,
			Neck = 11,
			Shoes = 12,
			Tops = 13,
			Blank = 14
		}

		public ItemTier costFactor;
		
		public string		_itemName;
		
		[SerializeField]
		public ItemTag[] 	tags ;
		
		/// <summary>
		/// FormerlySerializedAs lets data saved under the old field name load into this field.
		/// </summary>
		[SerializeField,AssetReference(typeof(Sprite))]
		[FormerlySerializedAs("_rspritePreview")]
		public AssetReference	spritePreview;

		[SerializeField,AssetReference(typeof(UMACharacterItem))]
		[FormerlySerializedAs("_rumaItem")]
		public AssetReference	umaItem;
		
		[SerializeField]
		public UMAType	umaType;

		public AssetReference SpritePreview { get { return spritePreview; } }

		public AssetReference UmaItem { get { return umaItem; } }

		public ItemTag[] Tags { get { return tags; } }

		public int CostFactor => (int)costFactor;

		public UMAType UMAType { get { return umaType; } }

		/// <summary>
		/// Does a linear scan of tags. Array.Exists throws ArgumentNullException if tags is null.
		/// </summary>
		public bool HasTag( ItemTag tag)
		{
			return Array.Exists(tags, _=>_== tag);

        }
	}
}
