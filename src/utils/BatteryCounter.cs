/*
 * Debug widget showing the device battery charge as a rounded percentage, centred in a 100 by 100
 * box at the screen's bottom-left corner.
 */
using UnityEngine;

namespace utils
{
	public class BatteryCounter : DebugWidget
	{
		protected override Rect ScreenRect
		{
			get
			{
				float width = 100f;
				float height = 100f;
				float left = 0;
				float top = Screen.height - height;

				return new UnityEngine.Rect(left, top, width, height);
			}
		}

		public override void DrawContent()
		{
			GUILayout.BeginVertical();
	        GUILayout.BeginHorizontal();
	        GUILayout.FlexibleSpace();
	        // A level of 0.734 becomes 73.4, shown as 73%.
	        GUILayout.Label("Battery: " + (SystemInfo.batteryLevel * 100).ToString("n0") + "%");
	        GUILayout.FlexibleSpace();
	        GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
    }
}
