namespace TORLAVAN.Model
{
	/// <summary>
	/// Whether the student wears, owns, can buy or cannot afford a shop item.
	/// </summary>
	public enum ItemOwnStatus
	{
		Equipped, Owned, CanPurchase, CannotPurchase
	}
}
