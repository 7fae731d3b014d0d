/*
 * Declares a flash card mode that derives from the abstract mode base and adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components
{
	public class FlashCardModeGrid : AbstractFlashCardModeController
	{
	}
}
