/*
 * Audio group whose clips come from a serialized list of keyed items. A key lookup is built lazily
 * on first use, and random picks remember the last index so they avoid repeats.
 */
namespace TORLAVAN.Content
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[CreateAssetMenu( menuName = "Content/Audio/Audio Group")]
	public class AudioLibraryGroup : AbstractAudioGroup
	{
		[SerializeField]
		private List<AudioLibraryItem>
						_items = new List<AudioLibraryItem>();
		
		/// <summary>
		/// Not serialized. Setup resets it to -1, so the first random pick may be any index.
		/// </summary>
		private int 	_lastRandomIndex;
		
		private Dictionary<string, AudioLibraryItem> 
						_itemLookup;
		
		public override void Setup()
		{
			_lastRandomIndex = -1;
			
			_itemLookup = new Dictionary<string, AudioLibraryItem>();
			
			for(int i=0;i < _items.Count;i++)
			{
				var item = _items[i];
				
				// Add throws on a duplicate key, so every key in _items must be unique.
				_itemLookup.Add(item.key, item);
			}
		}
		
		public override AudioClip GetRandom(bool excludeLast = true)
		{
			if (_itemLookup == null)
				Setup();
			
			int count = _items.Count;
			
			_lastRandomIndex = excludeLast ? GetRandomIndexExcluding(count, _lastRandomIndex) : (count > 0 ? UnityEngine.Random.Range(0, count) : -1);
			
			if (_lastRandomIndex <0)
			{
				return null;
			}
			
			return _items[_lastRandomIndex].LoadClip();
		}

		public override AudioClip GetAudioClip(string key)
		{
			if (_itemLookup == null)
				Setup();
			
			if (_itemLookup.ContainsKey(key))
				return _itemLookup[key].LoadClip();
			else
				return null;
		}


	}
}
