/*
 * Label for one lesson on the lesson map, showing its title and a count over a total. Setup caches
 * the RectTransforms and asks the student progress proxy whether the lesson is locked. For an
 * unlocked lesson it fills the texts and calls LayoutLabel, which picks the background sprite and
 * offsets for the requested layout. A locked lesson hides its name and count and keeps whatever
 * position and sprite the prefab had.
 */
namespace TORLAVAN.Student.View.Components
{
    using TORLAVAN.Model;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;
    using UnityEngine.UI;

    public class LessonLabel : MonoBehaviour
    {
        #region Public Variables
        #endregion

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Text _textCount                         = default;
        [SerializeField]
        private Text _textTotal                         = default;
        [SerializeField]
        private Text _textName                          = default;
        [SerializeField]
        private Image _imageBackground                  = default;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _spriteBL                        = default;
        [SerializeField]
        private Sprite _spriteBC                        = default;
        [SerializeField]
        private Sprite _spriteBR                        = default;
        [SerializeField]
        private Sprite _spriteTL                        = default;
        [SerializeField]
        private Sprite _spriteTC                        = default;
        [SerializeField]
        private Sprite _spriteTR                        = default;
        #endregion

        #region Private Variables
        /// <summary>
        /// Used as the y position for the three top layouts; its default is 0.
        /// </summary>
        float _yOffsetTop                               = default;
        /// <summary>
        /// Used as the y position for the three bottom layouts.
        /// </summary>
        float _yOffsetBottom                            = -124f;

        private RectTransform _rectTransform            = default;
        private RectTransform _backgroundRectTransform  = default;
        #endregion

        #region Private Functions
        #endregion

        #region Public Functions
        public void Setup(LessonVO lesson, LessonLabelLayout layout, float yOffsetTop, float yOffsetBottom)
        {
            // Cached here because LayoutLabel reads both transforms and only runs after this.
            _rectTransform                  = GetComponent<RectTransform>();
            _backgroundRectTransform        = _imageBackground.GetComponent<RectTransform>();

            bool isLocked                   = RCF.StudentProgressProxy.instance.IsLessonLocked(lesson);
            if (!isLocked)
            {
                // Both values stay at zero, so an unlocked label reads 0 and /0.
                int total                       = 0;
                int count                       = 0;

                _textName.text                  = lesson.title;
                _textCount.text                 = count.ToString();
                _textTotal.text                 = "/" + total;

                LayoutLabel(layout);
            }
            else
            {
                // The total text is left active, so a locked label still shows it.
                _textName.gameObject.SetActive(false);
                _textCount.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Works on copies of both anchored positions and writes them back at the end, so any field
        /// a case leaves alone keeps its current value. Top layouts use the B sprites and bottom
        /// layouts the T sprites. Left and right set x to 35 and -35; middle keeps x. Example:
        /// BottomLeft gives sprite TL, the label at (35, -124) and background y 68. TopMiddle gives
        /// sprite BC, y 0 and an unchanged x.
        /// </summary>
        private void LayoutLabel(LessonLabelLayout layout)
        {
            Vector2 mainPosition        = _rectTransform.anchoredPosition;
            Vector2 backgroundPosition  = _backgroundRectTransform.anchoredPosition;

            switch(layout)
            {
                case LessonLabelLayout.TopLeft:
                    _imageBackground.sprite = _spriteBL;
                    mainPosition.y          = _yOffsetTop;
                    mainPosition.x          = 35;
                    break;
                case LessonLabelLayout.TopMiddle:
                    _imageBackground.sprite = _spriteBC;
                    mainPosition.y          = _yOffsetTop;
                    break;
                case LessonLabelLayout.TopRight:
                    _imageBackground.sprite = _spriteBR;
                    mainPosition.y          = _yOffsetTop;
                    mainPosition.x          = -35;
                    break;
                case LessonLabelLayout.BottomLeft:
                    _imageBackground.sprite = _spriteTL;
                    mainPosition.y          = _yOffsetBottom;
                    mainPosition.x          = 35;
                    // Only bottom layouts move the background; top layouts keep the background's
                    // current y.
                    backgroundPosition.y    = 68f;
                    break;
                case LessonLabelLayout.BottomMiddle:
                    _imageBackground.sprite = _spriteTC;
                    mainPosition.y          = _yOffsetBottom;
                    backgroundPosition.y    = 68f;
                    break;
                case LessonLabelLayout.BottomRight:
                    _imageBackground.sprite = _spriteTR;
                    mainPosition.y          = _yOffsetBottom;
                    mainPosition.x          = -35;
                    backgroundPosition.y    = 68f;
                    break;
            }

            _backgroundRectTransform.anchoredPosition = backgroundPosition;
            _rectTransform.anchoredPosition     = mainPosition;
        }
        #endregion
    }
}
