using TORLAVAN.Model.Services;

namespace TORLAVAN.Model.Data
{
	/// <summary>
	/// A group of content (app, unit, lesson, activity set...) that is downloaded and loaded as a whole:
	/// its asset bundles and the scene it opens.
	/// </summary>
	public interface IContentGroup
	{
		/// <summary>Identifies the group for downloads.</summary>
		string groupID { get; }

		/// <summary>The scene loaded with the group, or null when it has none.</summary>
		string scene { get; }

		/// <summary>Adds the group's asset bundles to the list; isDownload also adds the ones only needed on disk.</summary>
		void GetAssetBundles(AssetBundleList assets, bool isDownload);

		string GetAssetBundleForTag(string tag);
	}
}
