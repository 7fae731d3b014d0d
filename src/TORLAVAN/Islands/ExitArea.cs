/*
 * Marker component carrying a public IsStart flag, true by default.
 */
using UnityEngine;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Islands
{
	public class ExitArea : MonoBehaviour {
		public bool IsStart = true;
	}
}
