/*
 * Declares an empty component that holds no data and adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.Model;

namespace TORLAVAN.Student.View.Components
{
	public class Sticker : MonoBehaviour
	{
	}
}
