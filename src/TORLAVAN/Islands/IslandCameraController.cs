/*
 * Places the scene camera every frame around an active target, which starts as the player. In
 * TopDown mode, a child points-of-interest calculator can supply both position and look point.
 * Otherwise the rotation eases toward the target's forward (Follow on the player) or world
 * forward, and the camera sits at target, plus rotated target offset, plus rotated camera offset.
 * Mode changes toggle objects tagged for each mode. Hard focus attaches a weight component to a
 * generated point of interest, and removing it lets that component fade before the calculator
 * drops it.
 */
using System;

using UnityEngine;
using DG.Tweening;


namespace TORLAVAN.Islands
{
	public class IslandCameraController : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField]
		private PlayerController	_player;
		[SerializeField]
		private Camera				_cameraScene;
		[SerializeField]
		private CameraZoomOutPoint	_zoomOutPoint;

		[Header("Settings")]
		[SerializeField]
		private float				_rotationSpeed = 1.2f;
		[SerializeField]
		private float				_smoothYSpeed = 1.5f;
		[SerializeField]
		private CameraMode			_cameraMode = CameraMode.TopDown;

		private ICameraTarget		_activeTarget;
		private Quaternion			_cameraRotation;
		private GameObject[] 		_hideInFollowMode;
		private GameObject[] 		_hideInTopDownMode;

		private float				_smoothY;
		#region variables
		public CameraTransitionArea[]	transitionAreas { get; private set; }
		public ICameraTarget 			activeTarget => _activeTarget;

		public Vector3 followOffset => _activeTarget.properties.GetCameraOffset(_cameraMode);
		
		public Vector3 targetOffset => _activeTarget.properties.GetTargetOffset(_cameraMode);

		public Camera cameraScene => _cameraScene;

		public CameraZoomOutPoint zoomOutPoint => _zoomOutPoint;

		public CameraMode cameraMode
		{
			get { return _cameraMode; }
			set
			{
				// The early return means tagged objects are toggled only on an actual change.
				if (_cameraMode == value) return;
				_cameraMode = value;
				OnCameraModeChanged();
			}
		}
		#endregion variables

		/// <summary>
		/// Found among child components in Start. SetCameraHardFocus requires it to be present.
		/// </summary>
		CalculatePointsOfInterest POICalculator;
		/// <summary>
		/// Holds the current hard-focus weight component, or null when no focus is set.
		/// </summary>
		LessonNodePoiWeight runTimeLessonPOI;

		public Vector3 targetLast { get; set; }

		/// <summary>
		/// Used in Update as Lerp(targetLast, computed point, targetBlend). A value of 1 uses the
		/// computed point only, and 0.5 stops halfway.
		/// </summary>
		public float targetBlend { get; set; }

		public float offsetBlend { get; set; }
		#region early_event_functions
		protected void Start()
		{
			offsetBlend= 1.0f;
			targetBlend = 1.0f;
			_activeTarget = _player;
			// Seeding with the target's current height stops the first smoothed frame from easing
			// up from zero.
			_smoothY = _activeTarget.target.position.y;
			_hideInFollowMode = GameObject.FindGameObjectsWithTag("HideInFollowMode");
            _hideInTopDownMode = GameObject.FindGameObjectsWithTag("HideInTopDownMode");
			POICalculator = gameObject.GetComponentInChildren<CalculatePointsOfInterest>();


			// The serialized starting mode never goes through the setter, so the visibility for it
			// is applied here.
			OnCameraModeChanged();
		}
		protected void Update()
		{
			// A NaN x means the calculator has no valid position, and control falls to the
			// target-based path.
			if (_cameraMode == CameraMode.TopDown && POICalculator != null && !float.IsNaN(POICalculator.CameraPosition.x)) {
				_cameraScene.transform.position = POICalculator.CameraPosition;
				_cameraScene.transform.forward = POICalculator.LookAtPosition - POICalculator.CameraPosition;
			} else {
				Transform target = _activeTarget.target == null ? _player.target : _activeTarget.target;

				bool toFollow = _cameraMode == CameraMode.Follow && _activeTarget == _player;
				// With a speed of 1.2 at 60 fps, delta is about 0.02, so each frame closes about
				// 2% of the remaining angle.
				float delta = _rotationSpeed * Time.deltaTime;
				Vector3 target_fwd = toFollow ? target.forward : Vector3.forward;
				_cameraRotation = Quaternion.Lerp(_cameraRotation,
					Quaternion.LookRotation(target_fwd, Vector3.up), delta);
				Vector3 targetPos = target.position;
				if (_activeTarget.smoothY)
				{
					// Example: _smoothY 0, target y 2, deltaTime 0.02 and speed 1.5 give a factor
					// of 0.03, so y becomes 0.06 and keeps closing in.
					targetPos.y = Mathf.Lerp(_smoothY, targetPos.y, Time.deltaTime * _smoothYSpeed);
					_smoothY = targetPos.y;
				}
				Vector3 target_offset = Vector3.Lerp(targetLast,targetPos + _cameraRotation * targetOffset, targetBlend);
				Vector3 position_offset = _cameraRotation * followOffset;
				Vector3 tagert_position = target_offset + position_offset;



				_cameraScene.transform.position = tagert_position;
				// Outside Follow, the expression reduces to -position_offset, so the camera looks
				// back along its own offset.
				_cameraScene.transform.rotation = toFollow
					? Quaternion.LookRotation(target_offset - tagert_position)
					: Quaternion.LookRotation(targetPos - (targetPos + position_offset));
			}
		}
		#endregion early_event_functions

		public void ClearMovement()
		{
			offsetBlend = 1f;
			targetBlend = 1f;
			// Kills tweens that target this component without completing them.
			DOTween.Kill(this, false);
		}

		public void GetCameraTransform(ICameraTarget cameraTarget,
			out Vector3 position, out Quaternion rotation)
			=> GetCameraTransform(cameraTarget, _cameraMode, out position, out rotation);

		public void GetCameraTransform(ICameraTarget cameraTarget, CameraMode mode,
			out Vector3 position, out Quaternion rotation)
		{
			if (_cameraScene == null || _player == null)
			{
				throw new UnityException("CameraScene & Player must be assigned");
			}

			Transform target = cameraTarget.target == null ? _player.target : cameraTarget.target;

			// Follow applies only when the resolved transform is the player's.
			bool toFollow = mode == CameraMode.Follow && target == _player.target;

			Vector3 target_fwd = toFollow ? target.forward : Vector3.forward;
			// Overwrites the eased rotation, so Update's next Lerp starts from this snapped value.
			_cameraRotation = Quaternion.LookRotation(target_fwd,
				Vector3.up);

			Vector3 target_offset = target.position + _cameraRotation * cameraTarget.properties.GetTargetOffset(mode);
			Vector3 position_offset = _cameraRotation * cameraTarget.properties.GetCameraOffset(mode);
			Vector3 tagert_position = target_offset + position_offset;

			position = target_offset + position_offset;
			// Looks from the computed position back toward target_offset.
			rotation = Quaternion.LookRotation(target_offset - tagert_position);
		}

		void OnCameraModeChanged()
		{
			// Hide or show objects per camera mode
			
			for (int i = 0; i < _hideInFollowMode.Length; ++i)
				_hideInFollowMode[i].SetActive(_cameraMode != CameraMode.Follow);

			for (int i = 0; i < _hideInTopDownMode.Length; ++i)
				_hideInTopDownMode[i].SetActive(_cameraMode != CameraMode.TopDown);
		}
		public void SetCameraHardFocus(LessonStructureComponent node, bool snapImmediately = false, System.Action onComplete = null)
		{
			// Clears any earlier focus so that only one runtime point of interest exists.
			ForceRemoveCameraHardFocus();
			runTimeLessonPOI = POICalculator.GeneratePoiForLessonStructureComponent(node).gameObject.AddComponent<LessonNodePoiWeight>();
			runTimeLessonPOI.onComplete = onComplete;

			if (snapImmediately)
			{
				runTimeLessonPOI.SnapToFullFocus();
			}
		}
		public void RemoveCameraHardFocus()
		{
			if (runTimeLessonPOI != null)
			{
				runTimeLessonPOI.Dissapear(POICalculator.RemoveRunTimePoi);
			}
		}
		void ForceRemoveCameraHardFocus()
		{
			if (runTimeLessonPOI != null)
			{
				// Zeroing the weight drops the old focus's pull at once, instead of waiting for it
				// to fade.
				runTimeLessonPOI.pointOfInterest.WeigthMultiplier = 0;
				runTimeLessonPOI.RemoveFullFocus();
				RemoveCameraHardFocus();
			}
		}
	}
}
