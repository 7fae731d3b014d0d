/*
 * A list entry for a student: Setup keeps the StudentVO for later reads through vo and shows its
 * fullName, while callers wire the exposed button.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TORLAVAN.Model.Data.Users;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentStudent : MonoBehaviour
    {
        public Button button;

        [SerializeField]
        private Text _textStudentName;

        public StudentVO vo { get; private set; }

        public void Setup(StudentVO student)
        {
            vo = student;
            _textStudentName.text = student.fullName;
        }
    }
}
