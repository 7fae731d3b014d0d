/*
 * Flash card content with text, an image name and an audio reference, plus reveal and blur state
 * that exists only at runtime.
 */
namespace TORLAVAN.Content
{
	using System;
	using UnityEngine;
	
	[CreateAssetMenu( menuName = "Content/Classroom/Flash Card")]
	public class FlashCardAsset : AbstractContentAsset
	{
		[SerializeField]
		private string 		_text;
		
		[SerializeField]
		private string 		_image;

		[SerializeField,AssetReference(typeof(AudioClip))]
		private AssetReference	_audio = new AssetReference();

		public string text { get { return _text; } }

		public string image { get { return _image; } }
		
		public AssetReference audio { get { return _audio; } }
		
		/// <summary>
		/// NonSerialized fields are not saved to the asset. blurLevel starts at 5 and both reveal
		/// flags start at false.
		/// </summary>
		[NonSerialized]
		public int blurLevel = 5;

		[NonSerialized]
		public bool revealedImage;
		
		[NonSerialized]
		public bool revealedText;
	}
}
