/*
 * Shows a course's name and message in two text fields. Any argument left out sets its field to an
 * empty string.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComponentCourseDetails : MonoBehaviour{
    [SerializeField] private Text courseNameText = null;
    [SerializeField] private Text courseMessageText = null;

    public void Setup(string courseName = "", string courseMessage = ""){
        courseNameText.text = courseName;
        courseMessageText.text = courseMessage;
    }
}
