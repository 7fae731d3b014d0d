/*
 * Keeps a single AudioListener on this proxy's object, added on first use, which callers position
 * each frame. If no caller sets it during a frame, LateUpdate moves it back to the origin facing
 * forward.
 */
using UnityEngine;

namespace TORLAVAN.Model
{
	public class AudioListenerProxy : AbstractProxy
	{

		public static AudioListenerProxy instance { get { return AbstractProxy.GetOrCreateProxy<AudioListenerProxy>(); } }

		private AudioListener audioListener = null;
		private static int lastSet = 0;

		public void SetListenerPosition(Vector3 worldPosition)
		{
			SetListenerPositionAndForward(worldPosition, Vector3.forward);
		}

		public void SetListenerPositionAndForward(Vector3 worldPosition, Vector3 worldForward)
		{

			if (audioListener == null)
			{
				Debug.Log(this + ": adding AudioListener");
				audioListener = gameObject.AddComponent<AudioListener>();
			}

			transform.position = worldPosition;
			transform.forward = worldForward;

			// Recording the frame lets LateUpdate in this same frame keep the caller's position.
			// The field is static, so all instances share it.
			lastSet = Time.frameCount;
		}

		private void LateUpdate()
		{
			if (Time.frameCount > lastSet)
			{
				transform.position = Vector3.zero;
				transform.forward = Vector3.forward;
			}
		}
	}
}
