/*
 * Serializable per-target camera settings: camera and target offsets for the Follow mode and for
 * every other mode, plus a transition duration, a DOTween ease and a rotation flag. Camera targets
 * hold one instance each, edited in the inspector, and callers pick the offsets by passing the
 * current CameraMode.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace TORLAVAN.Islands
{
	[Serializable]
	public class CameraTargetProperties
	{
		[SerializeField]
		private Vector3 _followCameraOffset = new Vector3(8f, 16.0f, -16f);

		[SerializeField]
		private Vector3 _followTargetOffset = new Vector3(0, 0, 0);

		[SerializeField]
		private Vector3 _topDownCameraOffset = new Vector3(8f, 16.0f, -16f);

		[SerializeField]
		private Vector3 _topDownTargetOffset = new Vector3(0, 0, 0);

		[SerializeField]
		private float _transitionTime = 1.0f;

		[SerializeField]
		private Ease _transitionEase = Ease.InOutQuad;

		[SerializeField]
		private bool _applyRotation = false;

		public CameraTargetProperties()
		{
		}

		/// <summary>
		/// Target offsets are not parameters here, so they keep their field initializer values of
		/// zero.
		/// </summary>
		public CameraTargetProperties(Vector3 followOffset, Vector3 topDownOffset, float transitionTime, Ease transitionEase, bool applyRotation)
		{
			_followCameraOffset = followOffset;
			_topDownCameraOffset = topDownOffset;
			_transitionTime = transitionTime;
			_transitionEase = transitionEase;
			_applyRotation = applyRotation;
		}
		public float transitionTime { get { return _transitionTime; } }
		public Ease transitionEase { get { return _transitionEase; } }
		public bool applyRotation { get { return _applyRotation; } }

		public Vector3 GetCameraOffset(CameraMode mode)
		{
			// Any mode other than Follow gets the top-down values.
			return mode == CameraMode.Follow ? _followCameraOffset : _topDownCameraOffset;
		}

		public Vector3 GetTargetOffset(CameraMode mode)
		{
			return mode == CameraMode.Follow ? _followTargetOffset : _topDownTargetOffset;
		}
	}
}
