/*
 * Player character on the island: loads the avatar, follows the NavMeshAgent, plays footsteps and
 * tells the finish script when the player stands in its trigger. Awake picks the recipe, Start
 * finds the finish script, and LateUpdate keeps the agent on the NavMesh and times footstep sounds
 * by the NavMesh area under the agent. FaceCamera briefly takes rotation away from the agent to
 * turn toward a camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;

using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;

namespace TORLAVAN.Islands
{
	public class PlayerController : AbstractWorldCharacterController, ICameraTarget
	{
		[SerializeField]
		private CameraTargetProperties _cameraProperties = new CameraTargetProperties();

		[Header("Settings")]
		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("footStepsGrass")]
		private AudioClip[] _footStepsGrass;
		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("footStepsWood")]
		private AudioClip[] _footStepsWood;

		[SerializeField]
		private float footstepTimer = 0.3f;

		[SerializeField]
		private float footstepVolume = 0.1f;

		private int _footStepIndex;
		private float _footStepTime;

		private FinishIslandScript finish;

		#region ICameraTarget implementation
		public Transform target { get { return transform; } }

		public bool smoothY { get { return true; } }

		public CameraTargetProperties properties { get { return _cameraProperties; } }

		#endregion

		public Vector3 StartPosition { get; set; }

		protected void Awake()
		{
			base.Awake();
			_footStepIndex = 0;
			// Teachers, and students without an avatar recipe, get a default boy recipe.
			if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent || StudentProxy.instance.AvatarRecipe == null)
			{
				controller.LoadCharacter(Resources.Load<TORLAVAN.UMA.UMACharacterRecipe>("UMA/Recipes/" + "RecipeBoy"), false);
			}
			else
			{
				controller.LoadCharacter(StudentProxy.instance.AvatarRecipe, false);
			}
		}

		public void Start()
		{
			finish = FindFirstObjectByType<FinishIslandScript>();
		}

		public void FaceCamera(Camera cam)
		{
			StopCoroutine("_FaceCamera");
			StartCoroutine(_FaceCamera(cam));
		}

		private IEnumerator _FaceCamera(Camera cam)
		{
			// Agent updates are paused during the 0.3 s tween so the agent doesn't overwrite the
			// rotation, then handed back.
			agent.updatePosition = false;
			agent.updateRotation = false;
			Vector3 pos = transform.position;
			Vector3 camPos = cam.transform.position;

			// Atan2 of the camera-to-player X/Z offset gives the yaw in degrees; five degrees are
			// taken off it.
			float angle = Mathf.Atan2(pos.z - camPos.z, pos.x - camPos.x) * Mathf.Rad2Deg;
			Vector3 ang = new Vector3(0, angle - 5, 0);
			DOTween.Kill(transform, false);
			transform.DOLocalRotate(ang, 0.3f).SetEase(Ease.InOutQuad);
			yield return new WaitForSeconds(0.3f);
			agent.updatePosition = true;
			agent.updateRotation = true;
		}

		new protected void LateUpdate()
		{
			base.LateUpdate();

			// An agent that fell off the NavMesh is warped back to StartPosition.
			if (!agent.isOnNavMesh)
			{
				agent.Warp(StartPosition);
			}
			if (agent.hasPath && controller.state == CharacterState.Walking)
			{
				// Area mask with a bit for each of the three named areas; a distance of zero
				// samples the path at the agent's current position.
				int mask = 1 << UnityEngine.AI.NavMesh.GetAreaFromName("Walkable");
				mask = mask | 1 << UnityEngine.AI.NavMesh.GetAreaFromName("Grass");
				mask = mask | 1 << UnityEngine.AI.NavMesh.GetAreaFromName("Wood");
				UnityEngine.AI.NavMeshHit hit;
				agent.SamplePathPosition(mask, 0f, out hit);
				if (hit.mask > 0)
				{
					// The hit's area bits select the wood clips, otherwise grass.
					AudioClip[] arr = (hit.mask & 8) > 0
						? _footStepsWood : _footStepsGrass;
					// Real time since startup is used, so footstep timing ignores Time.timeScale.
					if (Time.realtimeSinceStartup - _footStepTime > footstepTimer)
					{
						// Clips cycle in order: with 3 clips, step 4 plays clip 1.
						int index = _footStepIndex % arr.Length;
						TORLAVAN.Model.AudioProxy.instance.Play(arr[index], 0f, footstepVolume);
						_footStepTime = Time.realtimeSinceStartup;
						_footStepIndex++;
					}
				}
			}
			else
			{
				// Not walking resets the cycle, so the next walk starts with the first clip.
				_footStepIndex = 0;
			}
		}

		protected void OnTriggerStay(Collider other)
		{
			// Runs on every physics step the player stays inside the finish box.
			if (other.tag == "finishTriggerBox")
			{
				if (finish != null)
				{
					finish.IsInTrigger(true);
				}
			}
		}
	}
}
