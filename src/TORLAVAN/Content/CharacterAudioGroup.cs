/*
 * Audio group whose entries hold separate clips per character guide. The guide is fixed with
 * SetCharacterGuide or, when it is Auto, read from StudentProxy on each call, and random picks
 * avoid repeating the last index.
 */
namespace TORLAVAN.Content
{
	using System;
	using System.Collections.Generic;
	using TORLAVAN.Model;
	using UnityEngine;
	
	
	[CreateAssetMenu( menuName = "Content/Audio/Character Audio Group")]
	public class CharacterAudioGroup : AbstractAudioGroup
	{
		[SerializeField]
		private List<CharacterAudioLibraryItem>	
								_items = new List<CharacterAudioLibraryItem>();
		
		private int 			_lastRandomIndex = -1;

		private Dictionary<string, CharacterAudioLibraryItem> 
								_itemLookup;
		
		private CharacterGuide _guide;
		
		public override void Setup()
		{
			_lastRandomIndex = -1;
			
			_itemLookup = new Dictionary<string, CharacterAudioLibraryItem>();
			
			for(int i=0, iMax = _items.Count;i < iMax;i++)
			{
				var item = _items[i];
				
				// Duplicate keys make Add throw, so each key must be unique.
				_itemLookup.Add( item.key, item);
			}
		}
		
		public void SetCharacterGuide( CharacterGuide guide)
		{
			_guide = guide;
		}
		
		public override  AudioClip GetRandom( bool excludeLast = true)
		{
			if (_itemLookup == null)
				Setup();

			// Auto is resolved on every call, so a change to the student's guide takes effect on
			// the next clip without calling Setup again.
			var guide = _guide == CharacterGuide.Auto ? StudentProxy.instance.guide	: _guide;
			
			var count = _items.Count;
			
			// An empty list gives -1 here, and so a null clip.
			_lastRandomIndex = excludeLast ? GetRandomIndexExcluding( count , _lastRandomIndex) : (count > 0 ? UnityEngine.Random.Range(0, count) : -1);
			
			if (_lastRandomIndex < 0)
			{
				return null;
			}
			
			return _items[_lastRandomIndex].LoadClip( guide);
		}

		public override AudioClip GetAudioClip(string key)
		{
			if (_itemLookup == null)
				Setup();
			
			var guide = _guide == CharacterGuide.Auto ? StudentProxy.instance.guide : _guide;
			
			if (_itemLookup.ContainsKey(key))
				return _itemLookup[key].LoadClip(guide);
			else
				return null;
		}
	}
}
