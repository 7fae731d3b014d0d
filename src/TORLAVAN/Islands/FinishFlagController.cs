/*
 * Lesson structure element whose Traverse always returns true, so it never stops traversal.
 */
using UnityEngine;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.View;

namespace TORLAVAN.Islands
{
	public class FinishFlagController : LessonStructureComponent
	{
		public override bool Traverse(bool animate) {return true;}
	}
}
