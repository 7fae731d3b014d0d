/*
 * Offers a student or teacher choice, records it in LoginProxy and opens the login screen for that
 * role.
 */
using TORLAVAN.Model;
using TORLAVAN.Student.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Product_Student
{
    public class RoleSelectionComponent : BaseLoginComponent
    {
        [SerializeField] private Button studentButton;
        [SerializeField] private Button teacherButton;

        [SerializeField] private ViewLogin login;

        [SerializeField] private GameObject mainContainer;
        public override GameObject MainContainer => mainContainer;

        public override void Awake()
        {
            base.Awake();
            
            studentButton.onClick.AddListener(() => GoToLogin(true));
            teacherButton.onClick.AddListener(() => GoToLogin(false));
        }

        public void OnDestroy()
        {
            studentButton.onClick.RemoveAllListeners();
            teacherButton.onClick.RemoveAllListeners();
        }

        public void GoToLogin(bool isStudent)
        {
            // Stores the teacher claim as the inverse of isStudent before the login screen opens,
            // so the login form can read it.
            LoginProxy.instance.SetUserSaysHeIsATeacher(!isStudent);
            login.ShowLoginScreen(isStudent, false);
        }
    }
}
