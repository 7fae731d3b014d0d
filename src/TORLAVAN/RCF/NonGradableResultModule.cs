/*
 * Results for non-gradable activities. It overrides only the passed hook for students outside the
 * student book, which non-student viewers also reach. That hook animates make points from the
 * previous to the new total and shows the medal.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class NonGradableResultModule : ActivityResultModule
    {
        public NonGradableResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentPassed(ActivityResultVO data)
        {
            Ui.SetMakePointsFields(data.ProgressChanges.AwardedMakePoints);
            Ui.AnimateMakePoints(data.ProgressChanges.PreviousMakePoints, data.ProgressChanges.NewMakePointsTotal);
            Ui.DisplayMedalIcon(data, PassedJustNow);
        }
    }
}
