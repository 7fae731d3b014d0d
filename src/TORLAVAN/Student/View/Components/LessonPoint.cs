/*
 * Button icon for one map point, set up either as an exit or as a numbered lesson. Each Setup
 * picks an unlocked or locked sprite from student progress and resizes the icon to that sprite. It
 * also sets target to the node's transform for LessonOverview to project. Show and Hide only scale
 * the transform with DOTween; the object stays active after hiding.
 */
namespace TORLAVAN.Student.View.Components
{
    using DG.Tweening;
    using TORLAVAN.Islands;
    using TORLAVAN.Model;
    using UnityEngine;
    using UnityEngine.UI;

    public class LessonPoint : MonoBehaviour
    {
        #region Public Variables
        public Transform target {get; private set;}
        public LessonNode area {get; private set;}
        public Button button => _button;
        #endregion

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Button _button = default;
        [SerializeField]
        private Image _imageIcon = default;
        [SerializeField]
        private Text _textNumber =default;
        [SerializeField]
        private LessonLabel _label = default;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _spriteExit = default;
        [SerializeField]
        private Sprite _spriteExitLocked = default;
        [SerializeField]
        private Sprite _spriteActivity = default;
        [SerializeField]
        private Sprite _spriteActivityLocked = default;
        #endregion

        #region Public Functions
        public void Setup(ExitArea area, TORLAVAN.Model.Data.Content.UnitVO unit)
        {
            // The exit overload leaves area unset.
            target                              = area.transform;

            _label                              .gameObject.SetActive(false);
            _textNumber                         .gameObject.SetActive(false);

            // The start exit is always usable, whatever the unit's progress.
            bool isUnitPassed                   = RCF.StudentProgressProxy.instance.IsUnitPassed(unit) || area.IsStart;

            _imageIcon                          .sprite = isUnitPassed ? _spriteExit : _spriteExitLocked;
            _imageIcon                          .SetNativeSize();

            // Disabling the Button component leaves the icon visible but stops it taking clicks.
            _button                             .enabled = isUnitPassed;
        }

        public void Setup(LessonNode area, int index)
        {
            target                              = area.transform;
            this.area                           = area;

            // LessonLabel runs its own lock check and lays itself out only for unlocked lessons.
            _label                              .Setup(area.Lesson, area.layout, 0.125f, -0.145f);

            bool isLocked                       = RCF.StudentProgressProxy.instance.IsLessonLocked(area.Lesson);
            if (!isLocked == true)
            {
                _imageIcon                      .sprite = _spriteActivity;
                _textNumber                     .text = index.ToString();
            }
            else
            {
                _button                         .enabled    = false;
                _imageIcon                      .sprite     = _spriteActivityLocked;

                _label                          .gameObject.SetActive(false);
                _textNumber                     .gameObject.SetActive(false);
            }

            // Runs after either branch, so the icon takes the chosen sprite's size in both cases.
            _imageIcon                          .SetNativeSize();
        }

        public void Show(float delay)
        {
            // Starting from zero scale each time makes every Show a full pop, even if the point
            // was mid-animation.
            transform.localScale                = new Vector3(0, 0, 0);

            // Kill without completing stops any running Show or Hide tween before the new one
            // starts.
            DOTween.Kill(transform, false);
            transform
                .DOScale(Vector3.one, 0.3f)
                .SetEase(Ease.OutBack)
                .SetDelay(delay);
        }

        public void Hide()
        {
            DOTween.Kill(transform, false);
            transform
                .DOScale(Vector3.zero, 0.3f)
                .SetEase(Ease.InBack);
        }
        #endregion
    }
}
