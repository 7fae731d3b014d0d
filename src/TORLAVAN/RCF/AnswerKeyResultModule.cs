/*
 * Results for answer-key activities. It overrides only the passed hook that students outside the
 * student book and non-student viewers reach. That hook animates make points from the previous to
 * the new total and shows the medal, using the PassedJustNow flag set by Configure.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class AnswerKeyResultModule : ActivityResultModule
    {
        public AnswerKeyResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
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
