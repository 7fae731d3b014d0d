/*
 * Renders one unit's island card. Initialize sets the preview sprite, the title and the per-colour
 * medal counts, and turns on one progress icon per lesson. Each frame, LateUpdate drives a
 * parallax blend from the panel's horizontal position in the UI camera's view. Once, it starts a
 * coroutine that waits for layout, reads the icon positions and feeds two line renderers: one
 * through every lesson and one through unlocked lessons only. Initialize must run before the first
 * LateUpdate, which reads unit and uiCamera.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Content;
using TORLAVAN.UMA;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using Product_Student;

namespace TORLAVAN.Student.View.Components
{
	public class UnitPanel : MonoBehaviour
    {
        [SerializeField]
        private Text islandNameField;

        [SerializeField]
        private Image islandPreview;

        [SerializeField]
        private Animator parallaxAnimator;

        [Header("Medals")]
		[SerializeField]
        private Text gold;

		[SerializeField]
        private Text silver;

		[SerializeField]
        private Text bronze;

		[SerializeField]
        private Text green;

        [SerializeField]
        private Text blue;

        [Header("Lesson Progress")]
        [SerializeField]
        private UILineRenderer lineComplete;

        [SerializeField]
        private UILineRenderer lineLocked;

        [SerializeField]
        private List<ProgressNodeIcon> lessonIcons;

        private Camera uiCamera;

        private MedalCount MedalCount { get; set; }

        private readonly int BLEND_HASH = Animator.StringToHash("Blend");

        UnitVO unit;

        /// <summary>
        /// Set by the coroutine so the line points are computed only once per panel.
        /// </summary>
        bool pointsSet = false;

        public void Initialize(UnitVO unit, Camera camera)
        {
            IslandAsset assetVO = DataProxy.instance.GetIslandAsset(unit.assetID);
            islandPreview.sprite = Resources.Load<Sprite>(assetVO.spriteFullsize.resourcePath);

            islandNameField.text = unit.title;
            uiCamera = camera;

            SetupMedalProgress(unit);
            SetupLessonProgress(unit.lessons);

            this.unit = unit;
        }

        private void SetupMedalProgress(UnitVO unit)
        {
            MedalCount medalCount = StudentProgressProxy.instance.GetTotalOwnedMedalCount(unit);
            MedalCount medalsMax = StudentProgressProxy.instance.GetTotalAvailableMedalCount(unit);

            MarkupMedalTextfield(gold, medalCount.Gold, medalsMax.Gold);
            MarkupMedalTextfield(silver, medalCount.Silver, medalsMax.Silver);
            MarkupMedalTextfield(bronze, medalCount.Bronze, medalsMax.Bronze);
            MarkupMedalTextfield(green, medalCount.Green, medalsMax.Green);
            MarkupMedalTextfield(blue, medalCount.Blue, medalsMax.Blue);
        }

        private void MarkupMedalTextfield(Text textField, int owned, int total)
        {
            // Shows owned over available, for example 2/5.
            textField.text = owned + "/" + total;
        }

        private void SetupLessonProgress(List<LessonVO> lessons)
        {
            try
            {
                foreach (ProgressNodeIcon icon in lessonIcons)
                {
                    // Every icon is hidden first, so icons beyond the lesson count stay off when a
                    // unit has fewer lessons.
                    icon.gameObject.SetActive(false);
                }

                for (int i = 0; i < Mathf.Min(lessons.Count, lessonIcons.Count); i++)
                {
                    ProgressNodeIcon icon = lessonIcons[i];
                    icon.gameObject.SetActive(true);

                    // The click callback is a no-op, so these icons only display progress.
                    icon.Setup(lessons[i], (LessonVO) => { });
                }
            }
            catch (System.Exception e)
            {
                // Any failure is logged and swallowed, which leaves the remaining icons hidden and
                // lets Initialize continue.
                Debug.LogException(e);
            }
        }

        private void LateUpdate()
        {
            // Viewport x runs from 0 to 1, so the blend spans -0.75 to 0.75 and is 0 when the
            // panel is centred; x = 0.8 gives 0.45.
            float panelPos = (uiCamera.WorldToViewportPoint(this.gameObject.transform.position).x - 0.5f) * 1.5f;
            parallaxAnimator.SetFloat(BLEND_HASH, panelPos);

            // The coroutine clears this condition on the same frame, so the next frame does not
            // start it again.
            if (!pointsSet)
            {
                SetPoints(unit.lessons);
            }
        }

        private void SetPoints(List<LessonVO> lessons)
        {
            StartCoroutine(SetPointsDelay(lessons));
        }

        private IEnumerator SetPointsDelay(List<LessonVO> lessons)
        {
		    // Set before any yield, so the flag takes effect during the StartCoroutine call
		    // itself.
		    pointsSet = true;

            Canvas.ForceUpdateCanvases();
		    // Icon positions are read only after this wait, so layout has already placed the
		    // icons.
		    yield return new WaitForSeconds(0.5f);

		    List<Vector2> allPoints = new List<Vector2>();
		    List<Vector2> unlockedPoints = new List<Vector2>();
			    
		    // Icons are indexed by lesson; lessons beyond the icon count get no point.
		    for (int i = 0; i < Mathf.Min(lessons.Count, lessonIcons.Count); i++) {
			    ProgressNodeIcon icon = lessonIcons [i];
			    LessonVO lesson = lessons [i];

			    var ring = icon.transform.GetChild (0).GetChild (0);
			    var ringCenterInWorld = ring.TransformPoint (ring.localPosition);

			    // Points are converted into lineComplete's local space, and lineLocked receives
			    // the same coordinates.
			    var pos = lineComplete.transform.InverseTransformPoint (ringCenterInWorld);
			    // After the first point, each point is added twice, giving p0, p1, p1, p2 for
			    // three lessons. Each consecutive pair then spans two neighbouring icons.
			    if (allPoints.Count > 0)allPoints.Add ((Vector2)pos);
			    allPoints.Add ((Vector2)pos);

			    // Locked lessons are left out of the complete line. With lesson 1 of three locked,
			    // that line joins lesson 0 straight to lesson 2.
			    if (!StudentProgressProxy.instance.IsLessonLocked (lesson)) {
				    if (unlockedPoints.Count > 0)unlockedPoints.Add ((Vector2)pos);
				    unlockedPoints.Add ((Vector2)pos);
			    } 
		    }

		    lineComplete.SetPoints (unlockedPoints);
		    lineLocked.SetPoints (allPoints);
        }
    }
}
