/*
 * Gate between lesson nodes that blocks navigation with a NavMeshObstacle until opened, and also
 * serves as a camera target. Awake enables the obstacle. Open, reached directly or through
 * Traverse, sets the obstacle to the inspector value, then either animates the gate or snaps its
 * animations to their end.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.View.Components;

namespace TORLAVAN.Islands
{
	public class LessonGateController : LessonStructureComponent, ICameraTarget
	{
		[SerializeField]
		private CameraTargetProperties _cameraProperties = new CameraTargetProperties();

		[Header("Components")]
		[SerializeField]
		private Animation[] animations;

		[SerializeField]
		private NavMeshObstacle navMeshObstacle;

		[SerializeField]
		private bool isEnabledObstacle;

		#region ICameraTarget implementation

		public bool smoothY { get { return false; } }

		public Transform target { get { return transform; } }

		public CameraTargetProperties properties { get { return _cameraProperties; } }

		#endregion

		protected void Awake()
		{
			navMeshObstacle.enabled = true;
		}

		public override bool Traverse(bool animate)
		{
			// Always returns true, so a structure's traversal continues past an opened gate.
			Open(animate);
			return true;
		}

		public void CloseVisualImmediately()
		{
		}

		public float Open(bool animate)
		{
			navMeshObstacle.enabled = isEnabledObstacle;

			if (animate)
			{
				// The result is the longest clip, e.g. clips of 1.5 s and 2.0 s return 2.0, so a
				// caller can wait until every animation has finished.
				float waitTime = 0;
				for (int i = 0; i < animations.Length; i++)
				{
					animations[i].Play();
					waitTime = Mathf.Max(waitTime, animations[i].clip.length);
				}
				foreach (var audio in GetComponents<AudioSource>())
				{
					audio.Play();
				}
				return waitTime;
			}
			else
			{
				for (int i = 0; i < animations.Length; i++)
				{
					Animation an = animations[i];
					string animName = an.clip.name;
					// Setting normalizedTime to 1 before playing shows the gate already in its
					// final, open pose without visible motion.
					an[animName].normalizedTime = 1f;
					an.Play();
				}
				return 0;
			}
		}
	}
}
