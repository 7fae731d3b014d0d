/*
 * Loads the guide character's appearance and reloads it whenever the student's guide changes.
 * Setup loads it once and subscribes to the change event, and OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;

using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.UMA;


namespace TORLAVAN.Islands
{
	public class GuideController : AbstractWorldCharacterController
	{
		public float followRadius = 4.0f;
		public float offsetDistance = 4.0f;

		public Transform followTarget;

		public bool locked { get; set; }

		public void Setup(UnitVO unit)
		{
			HandleEventGuideChanged();

			StudentProxy.instance.EventGuideChanged += HandleEventGuideChanged;
		}

		protected void OnDestroy()
		{
			if (StudentProxy.instance != null)
			{
				StudentProxy.instance.EventGuideChanged -= HandleEventGuideChanged;
			}
		}

		private void HandleEventGuideChanged()
		{
			// Nothing is loaded until both proxies and a current student exist.
			if (UserProxy.instance == null || StudentProxy.instance == null || StudentProxy.instance.CurrentStudent == null)
			{
				return;
			}
			// Teachers, and teachers acting as students, always get the same fixed recipe instead
			// of the student's guide.
			if (UserProxy.instance.IsTeacher || UserProxy.instance.IsTeacherAsStudent)
			{
				controller.LoadCharacter(Resources.Load<UMACharacterRecipe>("UMA/Recipes/" + "RecipeJetHelloFriends"), true);
			}
			else
			{
				controller.LoadCharacter(Resources.Load<UMACharacterRecipe>(UMADefsGuides.GetRecipeNameForGuide(StudentProxy.instance.CurrentStudent.guide, ItemProxy.instance.CurrentGuideType)), true);
			}
		}
	}
}
