/*
 * A list entry for a resource that exposes its button for callers and writes a given name into its
 * label.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentResource : MonoBehaviour
    {
        public Button button;

        [SerializeField]
        private Text _textName;

        public void Setup(string name)
        {
            _textName.text = name;
        }
    }
}
