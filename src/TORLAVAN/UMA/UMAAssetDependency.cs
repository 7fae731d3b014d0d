/*
 * Records an asset's name, its GUID and its path relative to a Resources folder.
 */
using UnityEngine;
using UMA;
using System;

namespace TORLAVAN.UMA
{
	[Serializable]
	public class UMAAssetDependency
	{
		public int listID;
		public string assetName;
		public string assetGUID;
		public string assetResourcePath;

		private const string kResources = "Resources/";

		public UMAAssetDependency(string assetName, string assetGUID, string assetPath)
		{
			this.listID = 0;
			this.assetName = assetName;
			this.assetGUID = assetGUID;
			this.assetResourcePath = GetResourcePath(assetPath);
		}

		/// <summary>
		/// Keeps the text after the first Resources/ and drops the last extension; for example,
		/// Assets/Art/Resources/Hair/Bob.asset gives Hair/Bob. If no dot is found, Substring
		/// throws.
		/// </summary>
		public string GetResourcePath(string assetPath)
		{
			string res = assetPath.Substring(assetPath.IndexOf(kResources) + kResources.Length);
			res = res.Substring(0, res.LastIndexOf("."));
			return res;
		}

		public T LoadAsset<T>() where T : UnityEngine.Object
		{
			return null;
		}
	}
}
