/*
 * Shows every unit of the current course as a scrollable set of tiles, playing an intro animation
 * and a fade when shown. Each tile gets its unit's island sprite, title and locked state. Only
 * unlocked tiles respond to clicks: a click fades out, closes all overlays and launches that
 * unit's island. The close button fades out and closes just this overlay.
 */
using Analytics;
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UView;
using Object = UnityEngine.Object;

namespace TORLAVAN.Student.View
{
    public class ViewUnitOverview : TORLAVAN.View.AbstractTORLAVANView
    {
        [Header("Prefabs")] [SerializeField] private Button closeButtonPrefab;
        [SerializeField] private GameObject unitTile;

        [Header("Components")] [SerializeField]
        private Animator fadeController;

        [SerializeField] private ScreenAnimator screenAnimator;
        [SerializeField] private RectTransform buttonCloseRoot;
        [SerializeField] private RectTransform unitContainer;
        [SerializeField] private ScrollRect scrollRect;

        private Button buttonClose;
        /// <summary>
        /// Set after the first Update and never cleared, so the scroll position is reset only once
        /// per instance.
        /// </summary>
        private bool scrollRectReset = false;

        protected override void OnShowStart(object data)
        {
            // A new close button is created from the prefab under buttonCloseRoot each time this
            // view is shown.
            var closeObj = Object.Instantiate(closeButtonPrefab.gameObject, buttonCloseRoot);
            buttonClose = closeObj.GetComponentInChildren<Button>();
            buttonClose.onClick.AddListener(HandleClosePressed);

            screenAnimator.PlayIntro();
            fadeController.SetTrigger("fade_out");
            
            var allUnits = CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse);
            SpawnPreviewIslands(allUnits);
        }

        protected override void Update()
        {
            base.Update();

            if (!scrollRectReset)
            {
                // (1, 1) is the top-right end of the ScrollRect's range; it is applied on the
                // first Update after the tiles have been spawned in OnShowStart.
                scrollRect.normalizedPosition = new Vector2(1, 1);
                scrollRectReset = true;
            }
        }

        private void SpawnPreviewIslands(IList<UnitVO> units)
        {
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                var islandAsset = DataProxy.instance.GetIslandAsset(unit.assetID);
                var pane = Object.Instantiate(unitTile, unitContainer).GetComponent<UnitPane>();
                // The island asset's resource path is loaded from Resources as the tile's sprite.
                var sprite = Resources.Load<Sprite>(islandAsset.spriteFullsize.resourcePath);
                var title = unit.title;
                var isLocked = StudentProgressProxy.instance.IsUnitLocked(unit);
                pane.Initialize(sprite, title, isLocked);
                if (!isLocked)
                {
                    // The lambda captures the loop-local unit, so each tile launches its own unit
                    // rather than the last one.
                    pane.GetComponent<Button>().onClick.AddListener(() => OnIslandButtonClicked(unit));
                }
            }
        }

        private void OnIslandButtonClicked(UnitVO unitVO)
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Units map goto");
            StartCoroutine(CloseAndLoad(unitVO));
        }

        private void HandleClosePressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Units map close");
            StartCoroutine(CloseOverlayImpl());
        }

        private IEnumerator CloseAndLoad(UnitVO unitVO)
        {
            fadeController.SetTrigger("fade_in");
            // Waits for the outro to finish before CloseAllOverlays, which also removes this view,
            // and before the island launches.
            yield return screenAnimator.PlayOutro();
            _controller.CloseAllOverlays();
            Student.Model.StudentModuleProxy.instance.LaunchIsland(unitVO);
            MusicProxy.instance.Stop(0.5f);
        }

        private IEnumerator CloseOverlayImpl()
        {
            fadeController.SetTrigger("fade_in");
            yield return screenAnimator.PlayOutro();
            CloseOverlay(this);
        }
    }
}
