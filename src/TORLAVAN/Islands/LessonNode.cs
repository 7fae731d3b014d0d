/*
 * Lesson node on the island that shows a lesson's state and acts as a camera target. Setup binds a
 * LessonVO and reads its locked and passed state from StudentProgressProxy, choosing disabled
 * textures, finished textures, or the current-node state with particles. While current, Update
 * polls progress each frame, feeds it to the inner material and switches to complete once the
 * lesson passes. Every frame, an unlocked node also toggles its glow animators by distance to the
 * player found in Start.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.View.Components;
using TORLAVAN.Student.View;
using DG.Tweening;

namespace TORLAVAN.Islands
{
	[RequireComponent(typeof(Collider))]
	public class LessonNode : LessonStructureComponent, ICameraTarget
	{
		[Header("Settings")]
		[SerializeField]
		[FormerlySerializedAs("layout")]
		private LessonLabelLayout _layout;

		[SerializeField]
		private CameraTargetProperties _cameraProperties = new CameraTargetProperties();

		[Header("Components")]
		[SerializeField]
		private Animator lessonNodeAnimator;

		[SerializeField]
		private Renderer inside;

		[SerializeField]
		private ParticleSystem _particles;

		[SerializeField]
		private Animator lessonNodeParticlesAnimator;

		[Header("Textures")]
		[SerializeField]
		private Texture2D disabledTextureModel;

		[SerializeField]
		private Texture2D disabledTexture;

		[SerializeField]
		private Texture2D finishedTexture;

		/// <summary>
		/// Every LessonNode in the structure gets Setup, even the ones later hidden.
		/// </summary>
		private bool _active;
		private bool isCurrentNode;

		private IslandSceneController islandSceneController;

		/// <summary>
		/// Hashes are computed once, so the animator calls don't look parameters up by string every
		/// frame.
		/// </summary>
		private int nodeGlowAnimatorHash = Animator.StringToHash("NodeGlow");
		private int lessonNodeActiveHash = Animator.StringToHash("Active");
		private int lessonNodeTapHash = Animator.StringToHash("Tap");

		private const float MIN_PARTICLE_TRIGGER_DISTANCE = 15;

		#region ICameraTarget implementation

		public bool smoothY { get { return false; } }

		public Transform target { get { return transform; } }

		public CameraTargetProperties properties { get { return _cameraProperties; } }

		#endregion

		public LessonVO Lesson { get; private set; }

		public LessonLabelLayout layout { get { return _layout; } }

		public Collider Collider { get; private set; }

		public bool IsUnlocked { get; private set; }
		public bool IsComplete { get; private set; }

		public void Setup(LessonVO lesson)
		{
			Lesson = lesson;

			Collider = GetComponent<Collider>();
			// A node can be unlocked and complete at once; it then skips the current-node branch
			// and gets finished textures.
			IsUnlocked = !StudentProgressProxy.instance.IsLessonLocked(lesson);
			IsComplete = StudentProgressProxy.instance.IsLessonPassed(lesson);
			if (!IsUnlocked)
			{
				SetDisabled();
			}
			if (IsUnlocked && !IsComplete)
			{
				if (_particles != null)
				{
					_particles.Play();
				}
				isCurrentNode = true;
			}
			if(IsComplete)
			{
				SetComplete();
			}
		}

		public override bool Traverse(bool animate)
		{
			// A node with no lesson never stops the structure's traversal.
			if (Lesson == null)
			{
				return true;
			}
			else if (StudentProgressProxy.instance.FinishedLesson == Lesson)
			{
				return false;
			}
			return StudentProgressProxy.instance.IsLessonPassed(Lesson, true);
		}

		public void Tap()
		{
			lessonNodeAnimator.SetTrigger(lessonNodeTapHash);
		}

		protected void Start()
		{
			islandSceneController = FindFirstObjectByType<IslandSceneController>();
		}

		protected void Update()
		{
			// Only the current node, unlocked but not passed at Setup, polls progress; it stops
			// polling once it becomes complete.
			if (isCurrentNode)
			{
				float progress = StudentProgressProxy.instance.GetLessonProgress(Lesson);
				if (inside != null)
				{
					// Accessing Renderer.material gives this node its own material instance, so
					// the progress value doesn't change other nodes.
					inside.material.SetFloat("_ForegroundProgress", progress);
				}
				if (StudentProgressProxy.instance.IsLessonPassed(Lesson))
				{
					isCurrentNode = false;
					SetComplete();
				}
			}

			UpdateLessonNodeParticles();
		}

		private void SetDisabled()
		{
			if (inside != null)
			{
				// Only when the inner renderer exists is the node's own renderer given the
				// disabled model texture.
				GetComponent<Renderer>().material.mainTexture =disabledTextureModel;
				inside.material.SetTexture("_Background", disabledTexture);
				inside.material.SetTexture("_Foreground", disabledTexture);
			}
		}

		private void SetComplete()
		{
			isCurrentNode = false;
			if (_particles != null)
			{
				_particles.Stop();
			}
			if (inside != null)
			{
				inside.material.SetTexture("_Background", finishedTexture);
				inside.material.SetTexture("_Foreground", finishedTexture);
			}
		}

		private void UpdateLessonNodeParticles()
		{
			// Locked nodes never update these animators, so they keep whatever state they last
			// had.
			if (IsUnlocked)
			{
				// islandSceneController comes from Start, which Unity runs before this object's
				// first Update.
				PlayerController player = islandSceneController.player;
				if (player != null)
				{
					// Toggle active lesson node particles & trails if within near distance of player
					bool active = Vector3.Distance(player.transform.position, transform.position) < MIN_PARTICLE_TRIGGER_DISTANCE;
					lessonNodeAnimator.SetBool(lessonNodeActiveHash, active);
					lessonNodeParticlesAnimator.SetBool(nodeGlowAnimatorHash, active);
				}
			}
		}
	}
}
