using UnityEngine;

namespace TORLAVAN.Model
{
	/// <summary>
	/// Used to make sure audio listener is initialized in the game at a convenient location.
	/// </summary>
	public class InitializeAudioListener : MonoBehaviour
	{
		// Use this for initialization
		private void Start()
		{
			// Puts the listener at the world origin once, on Start.
			AudioListenerProxy.instance.SetListenerPosition(Vector3.zero);
		}
	}
}	
