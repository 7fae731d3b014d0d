namespace TORLAVAN
{
	/// <summary>
	/// The student's guide; saved and sent as its int value. Maise is the first guide, None and unknown values fall back to her.
	/// Auto follows the student's guide.
	/// </summary>
	public enum CharacterGuide
	{
		None, Maise, Jet, Auto
	}
}
