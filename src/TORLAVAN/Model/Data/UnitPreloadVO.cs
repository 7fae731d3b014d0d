/*
 * Content group that wraps a unit for preview and loading bars without loading it. The group ID is
 * "Preload:" followed by the unit's own group ID, so it stays apart from the unit's group.
 * Equality and hashing use that prefixed ID. Asset bundle collection and tag lookup are passed on
 * to the wrapped unit.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using UnityEngine;

namespace TORLAVAN.Model.Data
{
	/// <summary>Load unit data - does not actually load the unit. Used for the preview screen and loading bars.</summary>
	public sealed class UnitPreloadVO : IContentGroup
	{
		private UnitVO unit;

		private readonly string _groupID;

		public UnitPreloadVO(UnitVO vo)
		{
			unit = vo;
			// The ID is computed once here, so later changes to the unit's groupID don't show up
			// in this object.
			_groupID = string.Format("Preload:{0}", unit.groupID);
		}
		
		public string id {
			get{ return unit.unitID;}
		}

		public string groupID {
			get{ return _groupID;}			
		}

		public string scene {
			get{ return unit.scene;}			
		}

		public override int GetHashCode()
		{
			return _groupID.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var other = obj as UnitPreloadVO;
			return other != null && other._groupID == _groupID;
		}

		public override string ToString()
		{
			return groupID;
		}

		public void GetAssetBundles(AssetBundleList assets,bool isDownload) {
			unit.GetAssetBundles(assets,isDownload);
		}

		public string GetAssetBundleForTag(string tag) {
			return unit.GetAssetBundleForTag(tag);
		}
	}
}
