/*
 * Keyed entry in an audio group that loads its clip on demand.
 */
namespace TORLAVAN.Content
{
	using System;
	using TORLAVAN.Model.Services;
	using UnityEngine;

	[Serializable]
	public class AudioLibraryItem
	{
		public string key { get { return _key; } }
		
		[SerializeField]
		private string 		_key = "";
		
		[SerializeField,AssetReference(typeof(AudioClip))]
		private AssetReference _clip;

		/// <summary>
		/// A Resources path takes precedence over bundle data, and with neither set the result is
		/// null. Resources.Load also returns null when nothing is at the path.
		/// </summary>
		public AudioClip LoadClip()
		{
			if (!String.IsNullOrEmpty(_clip.resourcePath))
			{
				return Resources.Load<AudioClip>(_clip.resourcePath);
			}
			if (!String.IsNullOrEmpty(_clip.assetBundle))
			{
				return AssetBundleService.LoadAsset<AudioClip>(_clip.assetName, _clip.assetBundle, false);
			}
			return null;
		}
	}
}
