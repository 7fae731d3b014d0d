/*
 * Shows one lesson as a node on a map, choosing its animator type from the student's progress and
 * calling back with the lesson when clicked.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using System;
using UnityEngine;
using UnityEngine.UI;

using TORLAVAN.Model;
using UView;


namespace Product_Student
{
    public class LessonNodeIcon : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image progressFill;

        [SerializeField] private Animator nodeAnimator;

        public static int SELECTED = Animator.StringToHash("selected");
        public static int TYPE = Animator.StringToHash("type");

        /// <summary>
        /// Checks run in order. A teacher viewing as a student gets type 5 before lock state is
        /// looked at; otherwise locked gets 1, passed gets 3, and anything else gets 2 plus its
        /// progress fill. Every case wires the click.
        /// </summary>
        public void Setup(LessonVO lesson, Action<LessonVO> onClick)
        {
            bool isLocked = StudentProgressProxy.instance.IsLessonLocked(lesson);
            bool isCompleted = StudentProgressProxy.instance.IsLessonPassed(lesson);
            if (UserProxy.instance.IsTeacherAsStudent)
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                nodeAnimator.SetInteger(TYPE, 5);
            }
            else if (isLocked)
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                nodeAnimator.SetInteger(TYPE, 1);
            }
            else if (isCompleted)
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                nodeAnimator.SetInteger(TYPE, 3);
            }
            else
            {
                if (button != null) button.onClick.AddListener(() => onClick(lesson));
                nodeAnimator.SetInteger(TYPE, 2);

                var progress = StudentProgressProxy.instance.GetLessonProgress(lesson);
                progressFill.fillAmount = progress;
            }
        }

        /// <summary>
        /// Selecting moves the node to the second-to-last sibling, e.g. index 3 of 5 children, so
        /// it draws above most siblings; deselecting keeps its place.
        /// </summary>
        public void Highlight(bool to)
        {
            if (to)
            {
                transform.SetSiblingIndex(transform.parent.childCount - 2);
            }

            nodeAnimator.SetBool(SELECTED, to);
        }
    }
}
