/*
 * Railroad crossing: freezes the train's animation while the player stands in the trigger and
 * blocks the NavMesh while the train passes through it. Start saves each animation state's speed,
 * and the trigger's events are forwarded here while enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace TORLAVAN.Islands
{
	public class RailroadCrossingController : MonoBehaviour
	{
		[SerializeField] private GameObject train;
		[SerializeField] private Animation trainAnimation;
		[SerializeField] private ColliderEvents trigger;
		[SerializeField] private NavMeshObstacle obstacle;
		[SerializeField] private LayerMask playerLayer;

		private Dictionary<AnimationState, float> cachedClipSpeeds = new Dictionary<AnimationState, float>();

		private void Start()
		{
			// Saved speeds let SetTrainAnim restore each clip's own speed, not a flat value.
			foreach (AnimationState state in trainAnimation)
				cachedClipSpeeds.Add(state, state.normalizedSpeed);
		}

		private void OnEnable()
		{
			// Removing first keeps a repeated enable from subscribing twice.
			trigger.onTriggerEnter -= OnTriggerEnter;
			trigger.onTriggerExit -= OnTriggerExit;
			trigger.onTriggerEnter += OnTriggerEnter;
			trigger.onTriggerExit += OnTriggerExit;
		}

		private void OnDisable()
		{
			trigger.onTriggerEnter -= OnTriggerEnter;
			trigger.onTriggerExit -= OnTriggerExit;
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject == train)
			{
				obstacle.enabled = true;
			}
			else if (IsPlayer(other))
			{
				SetTrainAnim(0);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.gameObject == train)
			{
				obstacle.enabled = false;
			}
			else if (IsPlayer(other))
			{
				SetTrainAnim(1);
			}
		}

		private bool IsPlayer(Collider other)
		{
			int otherLayer = other.gameObject.layer;
			return Contains(playerLayer, otherLayer);
		}

		private bool Contains(LayerMask mask, int layer)
		{
			// True only if the layer's bit is set, e.g. layer 8 in a mask holding bit 8 leaves the
			// mask unchanged.
			return mask == (mask | (1 << layer));
		}

		private void SetTrainAnim(float speedMultiplier)
		{
			// A multiplier of 0 freezes every clip; 1 restores the saved speeds.
			foreach (AnimationState state in trainAnimation)
				state.normalizedSpeed = cachedClipSpeeds[state] * speedMultiplier;
		}
	}
}
