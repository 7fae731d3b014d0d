/*
 * Swaps which guide image is in front by moving that transform to the end of its parent's
 * children.
 */
using UnityEngine;
namespace TORLAVAN.Student.View.Components
{
    public class GuideSelect : MonoBehaviour
    {
        [SerializeField] Transform _jet;
        [SerializeField] Transform _maise;

        public void SwitchToJet()
        {
            // In a UI canvas the last sibling is drawn last, so it renders above its siblings.
            _jet.SetAsLastSibling();
        }

        public void SwitchToMaise()
        {
            _maise.SetAsLastSibling();
        }
    }
}
