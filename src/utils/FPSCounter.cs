/*
 * Debug widget showing a smoothed frame rate in a 100x100 box in the bottom-right screen corner.
 */
using UnityEngine;

namespace utils
{
	public class FPSCounter : DebugWidget
	{
		private float deltaTime;

		protected override Rect ScreenRect
		{
			get
			{
				return new Rect((float)Screen.width - 100f, (float)Screen.height - 100f, 100f, 100f);
			}
		}

		private void Update()
		{
			// Moves the average 10% toward this frame's unscaled time: 0.02 and a 0.03 frame give
			// 0.021, so about 48 FPS.
			deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
		}

		private float GetFPS()
		{
			return 1f / deltaTime;
		}

		public override void DrawContent()
		{
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label($"FPS: {GetFPS().ToString("n0")}");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
	}
}
