namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// The stage a ContentGroupLoader is in. The scene's bundle (tagged "scene") loads after the
	/// group's other bundles.
	/// </summary>
	public enum ContentLoaderState
	{
		NotStarted,
		LoadingBundlesAndData,
		LoadingScene,
		Done
	}
}
