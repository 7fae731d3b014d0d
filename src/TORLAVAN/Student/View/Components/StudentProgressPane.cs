/*
 * Shows course progress in the profile. Start fills the medal totals for the current course and
 * creates one UnitPanel per course unit. It then sets up pagination with one page per unit,
 * focused on the last visited island. OnEnable and OnDisable send the screen-view and timing
 * analytics events. Update forwards each frame to the pagination controller that Setup creates.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace TORLAVAN.Student.View.Components
{
    public class StudentProgressPane : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Camera uiCamera;
        [SerializeField] private RectTransform islandPaneRoot;
        [SerializeField] private ScrollRectController scrollRectController;
        [SerializeField] private PaginationControls paginationControls;
        [SerializeField] private TotalMedalsEarned medalDisplay;

        [Header("Prefabs")]
        [SerializeField] private GameObject islandPanePrefab; 

        private PaginationController paginationHandler;

        protected void OnEnable()
        {
			Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("User Profile Progress");
			Analytics.AnalyticsTrackerProxy.instance.SendStartUserProfileProgressTiming();
		}

        protected void OnDisable()
        {
			Analytics.AnalyticsTrackerProxy.instance.SendStopUserProfileProgressTiming();
			Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("User Profile Progress");
        }

        private void Start()
        {
            Setup();
        }

        private void Setup()
        {
            var course = CourseProxy.instance.CurrentCourse;
            medalDisplay.SetMedalCount(TORLAVAN.RCF.StudentProgressProxy.instance.GetTotalOwnedMedalCount(course));

            var units = CourseProxy.instance.GetAllCourseUnits(course);
            SetupIslandPanes(units);
        }

        private void SetupIslandPanes(IList<UnitVO> unitVOs)
        {
            List<UnitPanel> islandPanes = GeneratePanes(unitVOs);
            paginationHandler = new PaginationController(scrollRectController.ScrollRect, paginationControls);
            // Page count equals the number of panes, which is one per unit; five units give five
            // pages.
            int totalCount = islandPanes.Count;
            int lastPosition = 0;

            // Focus is the index of the last visited unit; if it is not in the list, lastPosition
            // stays 0 and the first page is shown.
            UnitVO focusPoint = ViewUnits.FindLastVisitedIsland(unitVOs);
            for (int i = 0; i < unitVOs.Count; i++)
            {
                if (focusPoint == unitVOs[i])
                {
                    lastPosition = i;
                    break;
                }
            }

            UpdatePagination(totalCount, lastPosition);
        }

        private List<UnitPanel> GeneratePanes(IList<UnitVO> unitVOs)
        {
            List<UnitPanel> islandPanes = new List<UnitPanel>();
            foreach (var vo in unitVOs)
            {
                // The pane is instantiated under islandPaneRoot, and the prefab must carry a
                // UnitPanel component.
                var pane = Instantiate(islandPanePrefab, islandPaneRoot).GetComponent<UnitPanel>();
                pane.Initialize(vo, uiCamera);
                islandPanes.Add(pane);
            }
            return islandPanes;
        }

        private void UpdatePagination(int totalPages, int focusPage = 0)
        {
            paginationHandler.SetTotalPages(totalPages);
            // The second argument is passed as true when jumping to the focus page.
            paginationHandler.SetPage(focusPage, true);
        }

        private void Update()
        {
            // Runs each frame after Start has created paginationHandler.
            paginationHandler.Update();
        }
    }
}
