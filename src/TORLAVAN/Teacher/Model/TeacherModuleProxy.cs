/*
 * Holds the teacher module's view controller and canvas, and unloads every view from the
 * controller when the component is destroyed.
 */
using UnityEngine;
using UView;

namespace TORLAVAN.Teacher.Model
{
    public class TeacherModuleProxy : MonoBehaviour
    {
        [SerializeField]
        public ViewController viewController;

        [SerializeField]
        public Canvas canvas;

        protected void Awake()
        {

        }

        protected void OnDestroy()
        {
            viewController.UnloadAll();
        }
    }
}
