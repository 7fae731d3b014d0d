/*
 * Base for ScriptableObject audio groups that return clips at random or by key, with a shared
 * helper for random picks that avoid repeating the last one.
 */
namespace TORLAVAN.Content
{
	using System;
	using UnityEngine;
	
	public abstract class AbstractAudioGroup : ScriptableObject, TORLAVAN.Model.IAudioGroup
	{
		public string groupName { get { return _groupName; } }
		
		[SerializeField]
		private string 		_groupName = "Default";
		
		public abstract void Setup();
		
		public abstract AudioClip GetRandom( bool excludeLast = true);

		public abstract AudioClip GetAudioClip(string key);

		protected int GetRandomIndexExcluding( int length, int last)
		{
			// Length 0 gives -1, which callers treat as no clip. Length 1 gives 0 even when 0 was
			// the last pick.
			if (length <= 1)
			{
				return length -1;
			}
			
			int index = -1;
			
			int counter = 0;
			
			// Redraws at most 10 times. With length 3 and last 1 the result is almost always 0 or
			// 2, but it can still be 1.
			do{
				 index = UnityEngine.Random.Range( 0, length);
				
				counter++;
				
			}while (index == last && counter < 10);
			
			return index;
		}
	}
}
