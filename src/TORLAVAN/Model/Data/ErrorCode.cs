namespace TORLAVAN.Model.Data
{
	/// <summary>
	/// Tells which content a failed request was for; shown to the user as its number.
	/// </summary>
	public enum ErrorCode
	{
		None = 0,
		ActivityResult = 1,
		OpenGradables = 2,
		CourseContent = 3,
		AssetBundle = 4,
		RCFDataRequest = 5
	}
}
