using System;

namespace TORLAVAN.UMA
{
	// A overlay with some extra data
	[Serializable]
	public class UMACharacterOverlay
	{
		/// <summary>
		/// Stored inside a slot's overlay array; Clone copies the reference, not the object.
		/// </summary>
		public global::UMA.OverlayData overlay;
		public bool useSkinColour;
	}
}
