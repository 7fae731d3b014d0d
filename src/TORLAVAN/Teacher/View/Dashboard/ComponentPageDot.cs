/*
 * A page indicator dot that exposes its button for callers and shows or hides its inner dot image
 * on request.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentPageDot : MonoBehaviour
    {
        public Button button;

        [SerializeField]
        private Image _dot;

        public void Toggle(bool on)
        {
            _dot.gameObject.SetActive(on);
        }
    }
}
