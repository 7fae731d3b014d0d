/*
 * Empty component whose only requirement is an attached Collider.
 */
using UnityEngine;

namespace TORLAVAN.Islands
{
	[RequireComponent(typeof(Collider))]
	public class CameraTransitionArea : MonoBehaviour {

	}
}
