/*
 * Content group for a scene. It combines serialized bundle references with a runtime list of extra
 * bundle names, and GetAssetBundles reports both.
 */
namespace TORLAVAN.Content
{
	using System.Collections.Generic;
	using TORLAVAN.Model.Data;
	using TORLAVAN.Model.Services;
	using UnityEngine;

	[CreateAssetMenu(menuName = "Content/Scene Content")]
	public  class SceneContent : ScriptableObject, IContentGroup
	{
		[SerializeField]
		private string				_scene;

		[SerializeField]
		private AssetBundleReference[]
									_assets;
		
		/// <summary>
		/// Not serialized. Entries stay on the loaded asset until ClearAdditionalBundles is called,
		/// and AddAssetBundle skips names already present.
		/// </summary>
		private List<string>		_additionalAssetBundles = new List<string>();

		public string groupID
		{
			get { return _scene; }
		}

		public string scene => _scene;

		public void ClearAdditionalBundles()
		{
			_additionalAssetBundles.Clear();
		}

		public void AddAssetBundle(string assetBundle)
		{
			if (!_additionalAssetBundles.Contains(assetBundle))
			{
				_additionalAssetBundles.Add(assetBundle);
			}
		}

		public void GetAssetBundles(AssetBundleList assets, bool isDownload)
		{
			assets.AddAssetBundles(_assets, isDownload);
			// The extra bundle names go through the overload that takes no isDownload flag.
			assets.AddAssetBundles(_additionalAssetBundles);
		}


		public string GetAssetBundleForTag(string tag)
		{
			// Searches only the serialized references, not the extra names, and returns the first
			// match or null.
			for (int i = 0, iMax = _assets.Length; i < iMax; i++)
			{
				AssetBundleReference reference = _assets[i];
				if (reference.tag == tag)
				{
					return reference.assetBundle;
				}
			}

			return null;
		}
    }
}
