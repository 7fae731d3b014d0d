/*
 * Declares an abstract base class with no members, which the grid and linear flash card modes
 * extend.
 */
using Newtonsoft.Json;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Content;
using TORLAVAN.Model.Data;
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
	public abstract class AbstractFlashCardModeController
	{
	}
}
