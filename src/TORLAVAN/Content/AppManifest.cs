/*
 * Content group asset that lists the app's asset bundle references. It has no scene and uses the
 * asset's name as its group ID.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using UnityEngine;

namespace TORLAVAN.Content {
[CreateAssetMenu(menuName = "Content/Application Manifest")]
public class AppManifest : ScriptableObject, IContentGroup
{
	[Header("App Content")]
	[SerializeField]
	private AssetBundleReference[] _assets;

	#region IContentGroup

	public string scene { get { return null; } }
	public string groupID { get { return name; } }

	#region Assets
	public void GetAssetBundles(AssetBundleList assets, bool isDownload)
	{
		assets.AddAssetBundles(_assets, isDownload);
	}
		
	/// <summary>
	/// Searches the references in order and returns the bundle of the first one whose tag matches
	/// exactly, or null if none does.
	/// </summary>
	public string GetAssetBundleForTag(string tag)
	{
		for (int i = 0, l = _assets.Length; i < l; i++) {
			AssetBundleReference reference = _assets[i];
			if (reference.tag == tag) {
				return reference.assetBundle;
			}
		}
		return null;
	}

	#endregion
	#endregion
}
}
