/*
 * Attaches UI cameras to a scene object named UnityOverlay when one exists, optionally raising the
 * camera depth to 100 first. The object and its UnityOverlay component are looked up once and
 * cached. They are looked up again when the cache is empty or the object has been destroyed, since
 * Unity's object check treats destroyed objects as false.
 */
using UnityEngine;

namespace TORLAVAN.Model
{
	public class OverlayAndroidProxy : AbstractProxy
	{
		public static OverlayAndroidProxy instance => GetOrCreateProxy<OverlayAndroidProxy>();

		public void AddCameraToOverlayIfAvailable(Camera uiCamera, bool changeDepth = true)
		{
			if (changeDepth)
			{
				uiCamera.depth = CAMERA_DEPTH;
			}
			
			UnityOverlay cachedUnityOverlay = GetCachedUnityOverlay();
			if (cachedUnityOverlay)
			{
				cachedUnityOverlay.AddCamera(uiCamera);
			}
		}

		public void RemoveCamera(Camera uiCamera)
		{
			UnityOverlay cachedUnityOverlay = GetCachedUnityOverlay();
			if (cachedUnityOverlay)
			{
				cachedUnityOverlay.RemoveCamera(uiCamera);
			}
		}

		private const string OVERLAY_OBJECT_NAME = "UnityOverlay";
		private const int CAMERA_DEPTH = 100;
		private GameObject currentOverlayObject;
		private UnityOverlay currentUnityOverlay;

		private UnityOverlay GetCachedUnityOverlay()
		{
			if (!currentOverlayObject)
			{
				currentOverlayObject = GameObject.Find(OVERLAY_OBJECT_NAME);
			}
			if (currentOverlayObject && !currentUnityOverlay)
			{
				currentUnityOverlay = currentOverlayObject.GetComponent<UnityOverlay>();
			}
			return currentUnityOverlay;
		}
	}
}
