/*
 * Drives walk and idle animation states for a character moved by a NavMeshAgent, and switches its
 * visibility on or off. Awake caches the agent and the child UMACharacterController. Each
 * LateUpdate then compares the controller's movement delta with a threshold to move between
 * Walking and Idle, and leaves Jumping alone. SetCharacterVisibility is a coroutine that waits for
 * the avatar's shape to settle before it changes any renderer.
 */
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.UMA;
using UMA;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TORLAVAN.View;

namespace TORLAVAN.Islands
{
	[RequireComponent(typeof(NavMeshAgent))]
	public abstract class AbstractWorldCharacterController : MonoBehaviour
	{
		/// <summary>
		/// Compared against the squared magnitude of the movement delta, not against its length.
		/// </summary>
		public const float WALK_ANIMATION_THRESHOLD = 0.2f;

		public NavMeshAgent agent { get; private set; }
		public UMACharacterController controller { get; private set; }

		protected void Awake()
		{
			agent = GetComponent<NavMeshAgent>();
			controller = transform.GetComponentInChildren<UMACharacterController>();
		}

		protected void LateUpdate()
		{
			// A jump is never interrupted here; the jump state is left for other code to end.
			if (controller.state == CharacterState.Jumping)
				return;

			var moveDelta = controller.MovementDelta.sqrMagnitude;
			// A delta exactly equal to the threshold matches neither branch, so the current state
			// holds until the delta crosses the threshold in either direction.
			if (moveDelta > WALK_ANIMATION_THRESHOLD && controller.state != CharacterState.Walking)
			{
				controller.state = CharacterState.Walking;				
			}
			else if (moveDelta < WALK_ANIMATION_THRESHOLD && controller.state == CharacterState.Walking)
			{
				controller.state = CharacterState.Idle;				
			}
		}

		//this function will set the visibility of the character and its related projector attached to the feet 
		public IEnumerator SetCharacterVisibility(bool value)
		{
			var umaDataGuide = GetComponentInChildren<UMAData>();
			// Wait for the avatar to finish its shape updates
			while (umaDataGuide.isShapeDirty)
			{
				yield return null;
			}
			var renderers = controller.GetComponentsInChildren<Renderer>().ToList();

			foreach (var item in renderers)
			{
				item.enabled = value;
			}

			// The projector is searched from the controller's parent, so it can sit beside the
			// controller rather than under it; when there is none, only the renderers change.
			var projector = controller.transform.parent.GetComponentInChildren<Projector>();

			if(projector != null)
			{
				projector.enabled = value;
			}
		}



	}

}
