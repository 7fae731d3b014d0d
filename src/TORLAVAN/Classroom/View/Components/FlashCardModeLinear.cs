/*
 * Declares the linear flash card mode, which derives from the abstract base without adding
 * members.
 */
using TORLAVAN.Classroom.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components
{
	public class FlashCardModeLinear : AbstractFlashCardModeController
	{
	}
}
