namespace TORLAVAN.Model
{
	using UnityEngine;

	/// <summary>
	/// A named set of audio clips that AudioProxy looks up by group name.
	/// </summary>
	public interface IAudioGroup
	{
		string groupName { get; }

		void Setup();

		AudioClip GetRandom(bool excludeLast = true);

		AudioClip GetAudioClip(string key);
	}
}
