/*
 * Provides a Setup entry point that receives a lesson value.
 */
using UnityEngine;

namespace TORLAVAN.Student.View.Components
{
	public class LessonBadges : MonoBehaviour
	{
		public void Setup(TORLAVAN.Model.Data.Content.LessonVO lesson)
		{
			
		}
	}
}
