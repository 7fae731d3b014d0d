/*
 * Fills in one course entry: it sets the label and adds the click handler.
 */
using UnityEngine;
using UView;
using UnityEngine.UI;
using TORLAVAN.Model;
using System;
using TORLAVAN.Student;
using TORLAVAN.Model.Data.Content;
using System.Linq;
namespace TORLAVAN.Teacher.View.CourseSelection
{
	public class ComponentCourseSelection : MonoBehaviour
	{
		[SerializeField]
		private Text _textCourseName = default;
		[SerializeField]
		private Button _buttonCourseSelection = default;
		public void Setup(string bundleExternalID,SubscriptionVO subscription, UnityEngine.Events.UnityAction HandleCourseSelection)
        {
			// The label comes from the first bundle whose ExternalID contains the given ID as a
			// substring. Each call to Setup adds another listener, so repeated calls stack
			// handlers.
			_textCourseName.text = subscription.Bundle.Find(b => b.ExternalID.Contains(bundleExternalID)).DisplayName;
			_buttonCourseSelection.onClick.AddListener(HandleCourseSelection);
		}
	}
}
