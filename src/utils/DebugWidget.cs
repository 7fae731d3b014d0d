/*
 * Abstract IMGUI overlay that, on every OnGUI pass, draws the subclass's DrawContent inside a
 * boxed layout area at the rectangle the subclass provides, tinted white.
 */
using UnityEngine;

namespace utils
{
	public abstract class DebugWidget : MonoBehaviour
	{
		public string label = "_label_";

		protected abstract Rect ScreenRect { get; }

		private void OnGUI()
		{
			Rect screenRect = ScreenRect;
			GUI.color = Color.white;
			GUILayout.BeginArea(screenRect, GUI.skin.box);
			DrawContent();
			GUILayout.EndArea();
		}

		public abstract void DrawContent();
	}
}
