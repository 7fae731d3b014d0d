/*
 * Keyed audio entry with one clip reference per guide, loading the matching clip on demand.
 */
namespace TORLAVAN.Content
{
	using System;
	using TORLAVAN.Model;
	using TORLAVAN.Model.Services;
	using UnityEngine;
	
	[Serializable]
	public class CharacterAudioLibraryItem
	{
		public string key { get { return _key; } }
		
		[SerializeField]
		private string 		_key = "";
		
		[SerializeField,AssetReference(typeof(AudioClip))]
		private AssetReference _clipMale;
		
		[SerializeField,AssetReference(typeof(AudioClip))]
		private AssetReference _clipFemale;

		public AudioClip LoadClip(CharacterGuide guide)
		{
			// Only Jet selects _clipMale. Every other guide value, Auto included, falls through to
			// _clipFemale.
			var clipFile = guide == CharacterGuide.Jet ? _clipMale : _clipFemale;
			
			// The Resources path takes precedence over bundle data, and with neither set the
			// result is null.
			if (!String.IsNullOrEmpty(clipFile.resourcePath))
			{
				return Resources.Load<AudioClip>(clipFile.resourcePath);
			}
			if (!String.IsNullOrEmpty(clipFile.assetBundle))
			{
				return AssetBundleService.LoadAsset<AudioClip>(clipFile.assetName, clipFile.assetBundle, false);
			}
			return null;
		}

	}
}
