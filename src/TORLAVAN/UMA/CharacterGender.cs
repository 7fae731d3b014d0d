namespace TORLAVAN.UMA
{
	/// <summary>
	/// Gender of a student avatar, saved as its int value under "ge".
	/// </summary>
	public enum CharacterGender
	{
		None, Boy, Girl
	}
}
