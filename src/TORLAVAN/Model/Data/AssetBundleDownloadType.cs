namespace TORLAVAN.Model.Data
{
	/// <summary>
	/// Whether a bundle is already in the local store or must be downloaded.
	/// </summary>
	public enum AssetBundleDownloadType
	{
		Stored,
		Download
	}
}
