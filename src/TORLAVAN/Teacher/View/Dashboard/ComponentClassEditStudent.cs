/*
 * Fills a student row's name and email labels from explicit strings, or from a StudentVO, in which
 * case the email label reads "unknown". buttonRemove is left for callers to wire up.
 */
using TORLAVAN.Model.Data.Users;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentClassEditStudent : MonoBehaviour
    {
        public Button buttonRemove;

        [SerializeField]private Text _textStudentName;
        [SerializeField]private Text _textStudentEmail;

        public void Setup(StudentVO student)
        {
            this._textStudentName.text = student.fullName;
            this._textStudentEmail.text = "unknown";
        }

        public void Setup(string name, string email)
        {
            this._textStudentName.text = name;
            this._textStudentEmail.text = email;
        }
    }
}
