/*
 * Empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace TORLAVAN.Classroom.View.Components
{
    public class NoteWorldUI : MonoBehaviour
    {
    }
}
