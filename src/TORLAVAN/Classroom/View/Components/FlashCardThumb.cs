/*
 * Declares a Unity component with no members, so it contributes no behaviour of its own.
 */
using TORLAVAN.Classroom.Model;
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
	public class FlashCardThumb : MonoBehaviour
	{
	}
}
