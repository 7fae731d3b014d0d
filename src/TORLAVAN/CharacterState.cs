namespace TORLAVAN
{
	/// <summary>
	/// What a world character is doing; drives its animator.
	/// </summary>
	public enum CharacterState
	{
		Idle, Walking, Jumping, Teleporting, IslandIntro
	}
}
