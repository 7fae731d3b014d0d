/*
 * A student-app variant of the lesson list. It opens lessons through an iris-in transition to the
 * student classroom module and reports a different screen name. It uses a student header whose
 * back button reactivates the current student subscription and relaunches its units. It draws a
 * line prefab between units instead of a spacer.
 */
using Analytics;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.Classroom.View;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using TORLAVAN.View;
using UnityEngine;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ViewLessonPlansStudent : ViewLessonPlans
    {
        #region HEADER: View components

        [SerializeField] private GameObject linePrefab;
        
        #endregion

        protected override void OpenLessonView(LessonVO lesson)
        {
	        OpenOverlay<OverlayTransition>(TransitionVO.To<ViewClassroomModuleStudent>(0.5f, new ClassroomModuleVO(lesson, typeof(ViewLessonPlansStudent)), false, true, TransitionVO.TransitionType.IrisIn), null);
        }
        
        /// <summary>
        /// The callback ignores the success flag and launches units in either case.
        /// </summary>
        private void HandleStudentBarBack(ComponentStudentHeader sender)
        {
            //Load the subscription and launch all units from it
 	        var subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();
            SubscriptionProxy.instance.SetActiveSubscription(subscription, (bool a) =>
            {
            	StudentModuleProxy.instance.LaunchUnits(null, false);
            });
        }
        
        protected override void SendScreenEvent()
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Digital Book Lessons");
        }

        protected override void CreateHeader()
        {
            var header = Instantiate(prefabHeader, this.transform, false);
            ComponentStudentHeader barScreen = header.GetComponentInChildren<ComponentStudentHeader>();

            barScreen.Setup();
            barScreen.EventBack += HandleStudentBarBack;
        }

        /// <summary>
        /// The trailing call with last set to true adds nothing, so N units get N-1 lines.
        /// </summary>
        protected override void SpawnSeparator(RectTransform parent, bool last)
        {
            if (!last)
			{
				Instantiate(linePrefab, parent, false);
			}
        }
    }
}
