/*
 * Base MonoBehaviour for an IMGUI debug menu. Each frame, Update asks the overridable
 * ToggleVisibility whether to flip IsVisible, then calls the matching visible or invisible hook.
 * Subclasses build screens with the BeginCategory/EndCategory pair and the Button and RepeatButton
 * helpers, which share the style and button-size fields. InitializeStyles sizes fonts from the
 * screen, and CheckSwipeInput turns vertical movement of the first touch into scroll offset.
 */
using UnityEngine;

namespace utils
{
	public class DebugMenuBaseGUIService : MonoBehaviour
	{
		private const float ACTIVATION_TIME = 0.6f;

		protected GUIStyle labelStyle;

		protected GUIStyle buttonStyle;

		protected GUIStyle scrollStyle;

		protected GUIStyle indicatorStyle;

		protected float buttonWidth;

		protected float buttonHeight;

		private Vector2 scrollPosition;

		private Vector2 previousTouchPos;

		public float TouchProgress
		{
			get
			{
				return 0f;
			}
		}

		public bool IsVisible { get; protected set; }

		private bool IsTouchDevice
		{
			get
			{
				return false;
			}
		}

		protected virtual void OnBecameVisible()
		{
		}

		protected virtual void OnBecameInvisible()
		{
		}

		private void Update()
		{
			// ToggleVisibility returns false in this class, so visibility only changes in
			// subclasses that override it.
			if (ToggleVisibility())
			{
				IsVisible = !IsVisible;
				if (IsVisible)
				{
					OnBecameVisible();
				}
				else
				{
					OnBecameInvisible();
				}
			}
		}

		private void OnGUI()
		{
		}

		protected virtual void DrawContent()
		{
		}

		/// <summary>
		/// Opens a vertical box that must be closed with EndCategory; unmatched calls break the
		/// GUILayout group nesting.
		/// </summary>
		protected void BeginCategory(string title)
		{
			GUILayout.BeginVertical(GUI.skin.box);
			GUILayout.Label(title, labelStyle);
		}

		protected void EndCategory()
		{
			GUILayout.EndVertical();
		}

		protected bool Button(string title)
		{
			return Button(title, Color.white);
		}

		protected bool Button(string title, Color textColor, bool enabled = true, float spacingPixels = 5f)
		{
			// Content color and enabled state are saved here and restored before returning;
			// otherwise the text color and disabled state would carry over to every later control.
			Color contentColor = GUI.contentColor;
			GUI.contentColor = textColor;
			GUILayout.Space(spacingPixels);
			bool enabled2 = GUI.enabled;
			// ANDed with the current state, so a button inside an already disabled region stays
			// disabled even when enabled is true.
			GUI.enabled = enabled2 && enabled;
			GUILayout.BeginHorizontal();
			// Flexible space on both sides centers the fixed-size button in the row.
			GUILayout.FlexibleSpace();
			bool result = GUILayout.Button(title, buttonStyle, GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUI.enabled = enabled2;
			GUI.contentColor = contentColor;
			return result;
		}

		protected bool DrawButton(string title, Color? textColor = default(Color?), bool enabled = true, float spacingPixels = 5f)
		{
			Debug.LogWarning("DrawButton(string, Color?, bool, float) has been deprecated, use Button(string, Color, bool, float) instead");
			// A null color falls back to white, matching the plain Button overload.
			return Button(title, textColor.HasValue ? textColor.GetValueOrDefault() : Color.white, enabled, spacingPixels);
		}

		protected bool RepeatButton(string title)
		{
			return RepeatButton(title, Color.white);
		}

		/// <summary>
		/// Same layout and state restoration as Button, but GUILayout.RepeatButton reports true on
		/// every frame the button is held, not once per click.
		/// </summary>
		protected bool RepeatButton(string title, Color textColor, bool enabled = true, float spacingPixels = 5f)
		{
			Color contentColor = GUI.contentColor;
			GUI.contentColor = textColor;
			GUILayout.Space(spacingPixels);
			bool enabled2 = GUI.enabled;
			GUI.enabled = enabled2 && enabled;
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			bool result = GUILayout.RepeatButton(title, buttonStyle, GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUI.enabled = enabled2;
			GUI.contentColor = contentColor;
			return result;
		}

		protected virtual bool ToggleVisibility()
		{
			return false;
		}

		protected virtual void OnToggled()
		{
		}

		private void InitializeStyles()
		{
			// Font size is 3% of 90% of the shorter screen side: on 1920x1080, size is 972 and
			// fonts become 29.
			float size = Mathf.Min(Screen.width, Screen.height) * 0.9f;
			// Styles are created once, but the font sizes below are recomputed on every call so
			// they follow screen size changes.
			if (scrollStyle == null)
			{
				scrollStyle = new GUIStyle(GUI.skin.verticalScrollbar);
			}
			if (labelStyle == null)
			{
				labelStyle = new GUIStyle(GUI.skin.label)
				{
					fontStyle = FontStyle.Bold,
					alignment = TextAnchor.MiddleCenter
				};
			}
			if (buttonStyle == null)
			{
				buttonStyle = new GUIStyle(GUI.skin.button)
				{
					fontStyle = FontStyle.Bold,
					alignment = TextAnchor.MiddleCenter
				};
			}
			if (indicatorStyle == null)
			{
				indicatorStyle = new GUIStyle(GUI.skin.box);
			}
			buttonStyle.fontSize = Mathf.RoundToInt(size * 0.03f);
			labelStyle.fontSize = Mathf.RoundToInt(size * 0.03f);
		}

		private void CheckSwipeInput()
		{
			if (Input.touchCount <= 0)
			{
				return;
			}
			// Only the first touch is read; any other touches are ignored.
			Touch touch = Input.touches[0];
			switch (touch.phase)
			{
			case TouchPhase.Began:
				previousTouchPos = touch.position;
				break;
			case TouchPhase.Moved:
				// Adds the vertical movement since the last touch position: moving from y=100 to
				// y=130 raises scrollPosition.y by 30.
				scrollPosition.y += touch.position.y - previousTouchPos.y;
				previousTouchPos = touch.position;
				break;
			}
		}
	}
}
