/*
 * Loads the two guide characters, Jet and Maise, into their UMA controllers on Awake, each from
 * the recipe for the ItemProxy's current guide type.
 */
using TORLAVAN.Model;
using TORLAVAN.UMA;
using UnityEngine;

namespace TORLAVAN.Student.View
{
	public class LoadGuideCharacters : MonoBehaviour
	{
		[SerializeField]
		private UMACharacterController jetController;

		[SerializeField]
		private UMACharacterController maisieController;

		protected void Awake()
		{
			Refresh();
		}

		/// <summary>
		/// Reads CurrentGuideType at call time, so calling this again reloads both characters for
		/// whatever guide type is current then.
		/// </summary>
		public void Refresh()
		{
			jetController.LoadCharacter(UMADefsGuides.GetRecipeForGuide(CharacterGuide.Jet, ItemProxy.instance.CurrentGuideType), true);
			maisieController.LoadCharacter(UMADefsGuides.GetRecipeForGuide(CharacterGuide.Maise, ItemProxy.instance.CurrentGuideType), true);
		}
	}
}
