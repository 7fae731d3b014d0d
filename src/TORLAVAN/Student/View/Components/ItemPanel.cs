/*
 * Empty MonoBehaviour with no fields or methods; it adds no behaviour to its GameObject.
 */
namespace TORLAVAN.Student.View.Components
{
    using DG.Tweening;
    using TORLAVAN.Content;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;
    using UnityEngine.UI;

    public class ItemPanel : MonoBehaviour
    {
    }
}
