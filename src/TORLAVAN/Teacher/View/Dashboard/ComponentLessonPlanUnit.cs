/*
 * Collapsible dashboard row for a unit, backed by the unit's download manager from
 * UnitVODownloadProxy. Setup wires every main button to raise OnClicked, shows the title,
 * collapses the row and passes the manager to the base class. ToggleExpanded recomputes fullHeight
 * from the lessons container, keeps the previous value in cachedFullHeight and tweens the layout
 * element to the new height.
 */
using System;
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentLessonPlanUnit : ComponentDownloadBase
    {
        [SerializeField]private RectTransform _lastViewedObject = default(RectTransform);
        [SerializeField]private Button[] mainButtons;
        [SerializeField]private RectTransform _containerLessons;
        [SerializeField]private Text _textUnitName = default(Text);
        [SerializeField]private RectTransform _imageArrow = default(RectTransform);
        [SerializeField]private Image _backgroundExtraShadow = default(Image);
        [SerializeField]private LayoutElement _layoutElement = default(LayoutElement);

        public event System.Action OnClicked = () => { };
        public UnitVO UnitVO { get; private set; }

        public bool lastViewed
        {
            // Uses activeInHierarchy, so it reads false while any parent is inactive, even after
            // being set to true.
            get => _lastViewedObject.gameObject.activeInHierarchy;
            set => _lastViewedObject.gameObject.SetActive(value);
        }

        public RectTransform containerLessons => _containerLessons;
        public float fullHeight { get; private set; }
        public float cachedFullHeight { get; private set; }
        public float minHeight => 60f;

        public bool AllContentIsAvailable { get; private set; }

        public void Setup(UnitVO unit, RectTransform spawnRoot, int index)
        {
            lastViewed = false;
            
            UnitVO = unit;
            
            for (int i = 0; i < mainButtons.Length; i++)
            {
                mainButtons[i].onClick.AddListener(() =>
                {
                    OnClicked();
                });
            }
            
            _textUnitName.text = unit.title;

            var download = UnitVODownloadProxy.instance.GetDownloadVO(unit);
            ToggleExpanded(false);
            
            Setup(spawnRoot, download, index);
        }


        public void ToggleExpanded(bool expanded)
        {
            _imageArrow.localEulerAngles = new Vector3(0, 0, expanded ? -180 : 0);
            cachedFullHeight = this.fullHeight;
            // Example: a 300-high lessons container gives max(300, 20) + 65 = 365; collapsed
            // height is always 60.
            fullHeight = expanded ? Mathf.Max(_containerLessons.rect.height, 20f) + (minHeight + 5f) : minHeight;

            // Stops any running sequence targeted at this row without completing it, so the new
            // tween starts from the current size.
            DOTween.Kill(this, false);

            var sequence = DOTween.Sequence().SetTarget(this);
            
            var duration = expanded ? 0.4f : 0.3f;
            
            // Tweens preferred width to 0 and preferred height to fullHeight, over 0.4 s when
            // opening or 0.3 s when closing.
            sequence.Append(_layoutElement.DOPreferredSize(new Vector2(0, fullHeight), duration));

            if (_backgroundExtraShadow != null)
            {
                _backgroundExtraShadow.gameObject.SetActive(expanded);
            }

            sequence.Play();
        }
    }
}
