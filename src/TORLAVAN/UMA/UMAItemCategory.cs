namespace TORLAVAN.UMA
{
	/// <summary>
	/// Item category of an avatar slot, saved as its int value under "c". None is a slot of the base body.
	/// </summary>
	public enum UMAItemCategory
	{
		None, Hair, Hats, Tops, Glasses, Shoes
	}
}
