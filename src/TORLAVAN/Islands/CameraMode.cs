namespace TORLAVAN.Islands
{
	/// <summary>
	/// Island camera: following the player, or a top-down view over the points of interest.
	/// </summary>
	public enum CameraMode
	{
		Follow, TopDown
	}
}
