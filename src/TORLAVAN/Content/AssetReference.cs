/*
 * Serializable record that locates an asset by Resources path or by bundle and asset name, plus an
 * attribute that records the asset type expected for such a field.
 */
namespace TORLAVAN.Content
{
	using System;
	using UnityEngine;

	[Serializable]
	public class AssetReference : ISerializationCallbackReceiver
	{
		public string		resourcePath;
		public string		assetBundle;
		public string 		assetName;
		
		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
		}
	}
	
	public class AssetReferenceAttribute : PropertyAttribute
	{ 
		public System.Type type;
		public AssetReferenceAttribute (System.Type type)
		{
			this.type = type;
		} 
	} 
}
