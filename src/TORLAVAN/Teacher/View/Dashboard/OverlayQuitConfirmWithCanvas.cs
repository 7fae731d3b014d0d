/*
 * Quit confirmation popup with the same behaviour as OverlayQuitConfirm.
 */
using UnityEngine;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class OverlayQuitConfirmWithCanvas : OverlayQuitConfirm
	{
	}
}
