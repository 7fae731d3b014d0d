/*
 * Camera target placed at this transform, with zero offsets, a one-second InOutQuad transition,
 * rotation applied, and no Y smoothing.
 */
using DG.Tweening;
using UnityEngine;

namespace TORLAVAN.Islands
{
	public class CameraZoomOutPoint : MonoBehaviour, ICameraTarget
	{
		[SerializeField]
		private CameraTargetProperties _properties = new CameraTargetProperties(new Vector3(0,0,0), new Vector3(0,0,0), 1f, Ease.InOutQuad, true);

		#region ICameraTarget implementation
		public bool smoothY { get { return false; } }
		public Transform target { get { return transform; } }
		public CameraTargetProperties properties { get { return _properties; } }
		#endregion
	}
}
