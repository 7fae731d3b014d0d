using System.IO;
using UnityEngine;

namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// Where asset bundles are kept on disk and on the CDN. On the CDN a build's bundles sit in
	/// "&lt;root&gt;AssetBundles/&lt;platform&gt;/", with bundleInfo.txt and the platform's manifest bundle,
	/// which is named after the platform folder.
	/// </summary>
	public static class AssetBundleUtils
	{
		/// <summary>
		/// The local folder of downloaded bundles, ending in "/".
		/// </summary>
		public static string GetStorePath()
		{
			return Path.Combine(ApplicationProxy.instance.ContentDataPath, ApplicationDefs.kAssetStoreFolder);
		}

		/// <summary>
		/// The file listing the downloaded bundles, beside the store folder.
		/// </summary>
		public static string GetAssetHistoryPath()
		{
			return Path.Combine(ApplicationProxy.instance.ContentDataPath, ApplicationDefs.kAssetDownloadHistory);
		}

		/// <summary>
		/// The CDN folder, relative to the bucket, of this platform's bundles under rootFolder.
		/// </summary>
		public static string DownloadPath(string rootFolder)
		{
			return (string.IsNullOrEmpty(rootFolder) ? "" : rootFolder.TrimEnd('/') + "/") + ApplicationDefs.kAssetBundlesOutputPath + GetPlatformFolder() + "/";
		}

		/// <summary>
		/// The bundles' platform name, as Unity's build names it.
		/// </summary>
		public static string GetPlatformFolder()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return "StandaloneWindows";
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
					return "StandaloneOSX";
				default:
					return "StandaloneLinux64";
			}
		}
	}
}
