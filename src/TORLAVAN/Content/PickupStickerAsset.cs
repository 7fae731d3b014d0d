/*
 * Concrete sticker type with no extra data, creatable from the asset menu.
 */
namespace TORLAVAN.Content
{
	using UnityEngine;
	
	[CreateAssetMenu( menuName = "Content/Stickers/Pickup Sticker")]
	public class PickupStickerAsset : StickerAsset
	{
	}
}
