/*
 * Declares a Unity component with no members of its own, so it adds no behaviour to its object.
 */
using Opencoding.CommandHandlerSystem;
using TORLAVAN.Classroom.Model.Data;
using UnityEngine;
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
	public class FlashCardBlurRenderer : MonoBehaviour
	{
	}
}
