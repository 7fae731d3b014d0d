/*
 * Serializable pairing of a tag with an asset bundle name and an unpack flag. Its string form is
 * just the bundle name.
 */
using System;

namespace TORLAVAN.Content {
[Serializable]
public class AssetBundleReference
{
	public AssetBundleReference(string tag, string assetBundle, bool unpack)
	{
		this.tag = tag;
		this.assetBundle = assetBundle;
		this.unpack = unpack;
	}

	public string tag;
	public string assetBundle;
	public bool unpack = true;

	override public string ToString()
	{
		return assetBundle;
	}
}
}
