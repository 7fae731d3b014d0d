using UnityEngine;
using UnityEngine.UI;

public class AssignTextColorOnButtonState : MonoBehaviour {
	[SerializeField]
	private Button button;
	[SerializeField]
	private Text text;

	private bool previousState = false;

	void Awake () {
		// Starts inverted so the first Update always applies the alpha.
		previousState = !button.interactable;
	}

	void Update () {
		if (button.interactable == previousState) return; // Early out to avoid unneeded calculations
		previousState = button.interactable; // Save the current state so we can use it later

		// Only the alpha follows the button's colour block; the text keeps its own RGB.
		var newAlpha = button.interactable ? button.colors.normalColor.a : button.colors.disabledColor.a;
		var colorWithDesiredAlpha = new Color(text.color.r, text.color.g, text.color.b, newAlpha);
		text.color = colorWithDesiredAlpha;

	}
}
