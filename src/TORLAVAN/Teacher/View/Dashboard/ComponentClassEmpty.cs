/*
 * Marker component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentClassEmpty : MonoBehaviour
    {

    }
}
