/*
 * Book page content asset with text, an image reference and an audio reference; both references
 * start as empty instances.
 */
namespace TORLAVAN.Content
{
	using System;
	using UnityEngine;
	
	[CreateAssetMenu( menuName = "Content/Classroom/Book Page")]
	public class PrintAsset : AbstractContentAsset
	{
		[SerializeField]
		private string 			_text;
		
		public string text { get { return _text; } }
		
		[SerializeField,AssetReference(typeof(Texture))]
		private AssetReference	_image = new AssetReference();

		public AssetReference image { get { return _image; } }
		
		[SerializeField,AssetReference(typeof(AudioClip))]
		private AssetReference	_audio = new AssetReference();
		
		public AssetReference audio { get { return _audio; } }

		/// <summary>
		/// Checks only assetName, so audio set only through resourcePath reports false.
		/// </summary>
		public bool	HasAudio { get { return !String.IsNullOrEmpty(_audio.assetName); } }
	}
}
