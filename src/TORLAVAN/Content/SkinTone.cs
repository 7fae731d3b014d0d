/*
 * Skin colour asset that compares a Color32 with its stored colour.
 */
namespace TORLAVAN.Content
{
	using UnityEngine;
	
	public class SkinTone : ScriptableObject {
		
		[SerializeField]
		private Color32 color;
		
		public Color32 Tone => color;

		/// <summary>
		/// Color32 channels are bytes, so each comparison is between whole numbers from 0 to 255.
		/// </summary>
		public bool IsSameColor(Color32 other)
		{
			return
				Mathf.Approximately(color.r, other.r) &&
				Mathf.Approximately(color.g, other.g) &&
				Mathf.Approximately(color.b, other.b) &&
				Mathf.Approximately(color.a, other.a);
		}
	}
}
