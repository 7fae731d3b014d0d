/*
 * Label that shows a unit's title. ShowUnit ignores the unit already set and any call made while a
 * show is in progress. Otherwise it stores the unit and runs a coroutine that holds IsShowing true
 * for one frame before writing the title.
 */
namespace TORLAVAN.Student.View.Components
{
    using System.Collections;
    using DG.Tweening;
    using TORLAVAN.Model.Data.Content;
    using UnityEngine;
    using UnityEngine.UI;

    public class UnitLabel : MonoBehaviour
    {
        #region Public Variables
        public bool IsShowing {get; private set; }
        public UnitVO unit {get; private set; }
        #endregion

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Button _buttonPlay          = default;
        [SerializeField]
        private Text _textName              = default;

        [SerializeField]
        private Image _imageButtonPlay      = default;
        [SerializeField]
        private Image _imageButtonIcon      = default;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _spriteButton        = default;
        [SerializeField]
        private Sprite _spriteButtonLocked  = default;
        [SerializeField]
        private Sprite _spriteIcon          = default;
        [SerializeField]
        private Sprite _spriteIconLock      = default;
        #endregion

        #region MonoBehaviour
        protected void Awake()
        {
        }
        #endregion

        #region Public Functions
        public void ShowUnit(UnitVO vo)
        {
            // Passing the stored unit again returns here.
            if(IsShowing == true || unit == vo)
            {
                return;
            }
            // The unit is stored before the coroutine starts, so a second call with it returns
            // even before the title is written.
            unit                        = vo;
            // StartCoroutine needs this GameObject to be active.
            StartCoroutine(RoutineShow(vo));
        }
        #endregion

        #region Private Functions
        private IEnumerator RoutineShow(UnitVO unit)
        {
            IsShowing                   = true;
            // Calls to ShowUnit during this frame return early because IsShowing is still true.
            yield return null;

            IsShowing                   = false;
            _textName                   .text = unit.title;
        }
        #endregion
    }
}
