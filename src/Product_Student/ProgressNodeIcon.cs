/*
 * Shows one lesson as a hexagon node whose icons, colours and fill reflect the student's progress,
 * and which calls back with the lesson when clicked. Setup resets the node first, so it can be
 * called again on the same node. Highlight enlarges and tints the node.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Product_Student
{
    public class ProgressNodeIcon : MonoBehaviour
    {
        [SerializeField] private GameObject completedIcon;
        [SerializeField] private GameObject teacherLockIcon;
        [SerializeField] private GameObject progressLockIcon;
        [SerializeField] private Button button;
        [SerializeField] private Image hexagonBackground;
        [SerializeField] private Image progressBackground;
        [SerializeField] private Image progressFill;
        [SerializeField] private Color32 lockedColor;
        [SerializeField] private Color32 passedColor;
        [SerializeField] private Color32 highlightColor;

        public void Setup(LessonVO lesson, Action<LessonVO> onClick)
        {
            // Hides every icon and drops old click listeners so a reused node carries nothing over
            // from its previous lesson.
            completedIcon.SetActive(false);
            teacherLockIcon.SetActive(false);
            progressLockIcon.SetActive(false);
            if (button != null) button.onClick.RemoveAllListeners();

            bool isLocked = StudentProgressProxy.instance.IsLessonLocked(lesson);
            bool isCompleted = StudentProgressProxy.instance.IsLessonPassed(lesson);
            // Locked wins over passed. Both show an empty fill with their own icon and colour.
            if (isLocked)
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                progressBackground.color = lockedColor;
                progressFill.fillAmount = 0;
                progressLockIcon.SetActive(true);
            }
            else if (isCompleted)
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                progressBackground.color = passedColor;
                progressFill.fillAmount = 0;
                completedIcon.SetActive(true);
            }
            else
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));

                // Only a lesson that is neither locked nor passed shows a partial fill.
                var progress = StudentProgressProxy.instance.GetLessonProgress(lesson);
                progressFill.fillAmount = progress;
            }
        }

        public void Highlight(bool to)
        {
            hexagonBackground.color = to ? highlightColor : Color.white;
            // Highlighted nodes grow to 1.2 times their size and move to the second-to-last
            // sibling, so with 5 children the node goes to index 3.
            transform.localScale = (to ? Vector3.one * 1.2f : Vector3.one);
            if (to)
            {
                transform.SetSiblingIndex(transform.parent.childCount - 2);
            }
        }
    }
}
