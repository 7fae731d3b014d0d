/*
 * Abstract base for sticker content assets; it adds no members.
 */
namespace TORLAVAN.Content
{
	using UnityEngine;
	
	public abstract class StickerAsset : AbstractContentAsset	
	{
	}
}
