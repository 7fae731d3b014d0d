/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.AI;

namespace TORLAVAN.Islands
{
	public class SceneryItem : MonoBehaviour 
	{
	}
}
