using System.Collections.Generic;
using UMA;
using UnityEngine;

namespace TORLAVAN.UMA
{
    /// <summary>
    /// 	Overlay library that stores the overlay asset locations. When the overlay dictionary
    ///		is updated it indexes the assets, and overlays are loaded from the resources folder
    ///		when instantiated.
    /// </summary>
    public class UMAOverlayLibrary : OverlayLibraryBase {
	
	public bool readWrite = false;
	public bool compress = false;
	/// <summary>
	/// List of OverlayAssets, these are the overlays resides in Resources.
	/// </summary>
	public List<UMAAssetDependency> overlayAssets = new List<UMAAssetDependency>();

	public int scaleAdjust = 1;

	/// <summary>
	/// Keyed by UMASkeleton.StringToHash of each assetName and built lazily by ValidateDictionary.
	/// </summary>
	Dictionary<int, UMAAssetDependency> _overlayDictionary;

	void Awake()
	{
		ValidateDictionary();
	}
	/// <summary>
	/// 	Updates the dictionary.
	/// </summary>
	public override void UpdateDictionary()
	{
		// Ensures the dictionary exists before Clear. When it was null, ValidateDictionary has
		// already filled it once, and this pass rebuilds it.
		ValidateDictionary();
		_overlayDictionary.Clear();
		for (int i = 0, count = overlayAssets.Count; i < count; i++)
		{
			var item = overlayAssets[i];
			if (item != null)
			{
				var hash = UMASkeleton.StringToHash(item.assetName);
				// Null entries are skipped. With duplicate names the first entry in overlayAssets
				// wins, and its listID records that position; later duplicates keep whatever
				// listID they had.
				if (!_overlayDictionary.ContainsKey(hash))
				{
					item.listID = i;
					_overlayDictionary.Add(hash, item);
				}
			}
		}
	}

	public UMAAssetDependency CreateAsset(OverlayData data)
	{
		return null;
	}
	/// <summary>
	/// 	Takes an existing overlay and adds it to the library.
	/// </summary>
	/// <param name="overlay">Overlay.</param>
	public override void AddOverlay(OverlayData overlay)
	{
		ValidateDictionary();

		var hash = UMASkeleton.StringToHash(overlay.overlayName);
		var i = 0;
		var count = overlayAssets.Count;
		// If the hash is known but no entry in overlayAssets has the same name, the library is
		// left unchanged.
		if (_overlayDictionary.ContainsKey(hash))
		{
			for (; i < count; i++)
			{
				if (overlayAssets[i] != null && overlayAssets[i].assetName == overlay.overlayName)
				{
					var asset = CreateAsset(overlay);
					overlayAssets[i] = asset;
					_overlayDictionary[hash] = asset;
					return;
				}
			}
		}
		else
		{
			var asset = CreateAsset(overlay);
			overlayAssets.Add(asset);
			_overlayDictionary[hash] = asset;
		}
	}

	/// <summary>
	/// Validates the dictionary.
	/// </summary>
	public override void ValidateDictionary()
	{
		// The field is assigned before UpdateDictionary runs. Its own ValidateDictionary call then
		// finds the field non-null and does not recurse.
		if (_overlayDictionary == null)
		{
			_overlayDictionary = new Dictionary<int, UMAAssetDependency>();
			UpdateDictionary();
		}
	}
	/// <summary>
	/// 	Instantiates the overlay.
	/// </summary>
	/// <returns>The overlay.</returns>
	/// <param name="name">Name.</param>
	public override OverlayData InstantiateOverlay(string name)
	{
		OverlayData overlay = Internal_InstantiateOverlay(UMASkeleton.StringToHash(name));
		if (overlay == null)
			throw new UMAResourceNotFoundException("OverlayLibrary: Unable to find: " + name);
		return overlay;
	}
	/// <summary>
	/// 	Instantiates the overlay.
	/// </summary>
	/// <returns>The overlay.</returns>
	/// <param name="nameHash">Name hash.</param>
	public override OverlayData InstantiateOverlay(int nameHash)
	{
		OverlayData overlay = Internal_InstantiateOverlay(nameHash);
		if (overlay == null)
			throw new UMAResourceNotFoundException("OverlayLibrary: Unable to find hash: " + nameHash.ToString());
		return overlay;
	}
	/// <summary>
	/// 	Instantiates the overlay.
	/// </summary>
	/// <returns>The overlay.</returns>
	/// <param name="name">Name.</param>
	/// <param name="color">Color.</param>
	public override OverlayData InstantiateOverlay(string name, Color color)
	{
		OverlayData overlay = Internal_InstantiateOverlay(UMASkeleton.StringToHash(name));
		if (overlay == null)
			throw new UMAResourceNotFoundException("OverlayLibrary: Unable to find: " + name);
		overlay.color = color;
		return overlay;
	}
	/// <summary>
	/// 	Instantiates the overlay.
	/// </summary>
	/// <returns>The overlay.</returns>
	/// <param name="nameHash">Name hash.</param>
	/// <param name="color">Color.</param>
	public override OverlayData InstantiateOverlay(int nameHash, Color color)
	{
		OverlayData overlay = Internal_InstantiateOverlay(nameHash);
		if (overlay == null)
			throw new UMAResourceNotFoundException("OverlayLibrary: Unable to find hash: " + nameHash.ToString());
		overlay.color = color;
		return overlay;
	}
	/// <summary>
	/// 	Internal method for instantiating overlays
	/// </summary>
	/// <returns>The overlay.</returns>
	/// <param name="nameHash">Name hash.</param>
	OverlayData Internal_InstantiateOverlay(int nameHash)
	{
		ValidateDictionary();

		UMAAssetDependency asset;
		// An unknown hash and an asset missing from Resources both give null. Every public
		// overload turns that null into UMAResourceNotFoundException.
		if (_overlayDictionary.TryGetValue(nameHash, out asset))
		{
			// Callers get a Duplicate() and never the loaded resource itself. The color overloads
			// set color on that result.
			var overlay = Resources.Load<OverlayData>(asset.assetResourcePath);
			if (overlay != null)
				return overlay.Duplicate();
		}
		return null;
	}

	public UMAAssetDependency[] GetAllOverlays()
	{
		return overlayAssets.ToArray();
	}
}
}
