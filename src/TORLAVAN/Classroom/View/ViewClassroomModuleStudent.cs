/*
 * Follows the same lesson flow as ViewClassroomModule, but opens the student control bar overlay
 * instead once the lesson's target view finishes showing.
 */
using UnityEngine;
using UView;
using TORLAVAN;
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Student.View;
using TORLAVAN.Classroom.Model;
using TORLAVAN.RCF;

namespace TORLAVAN.Classroom.View
{
    public class ViewClassroomModuleStudent : ViewClassroomModule
    {
        protected override void OpenControls()
        {
            viewController.OpenOverlay<OverlayControlbarStudent>();
        }
    }
}
