/*
 * Results for closed-gradable activities. The passed and failed hooks for students and for the
 * student book show the attempt's score as Score/MaxScore, for example 7 and 10 as "7/10".
 * Overriding the student-book hooks replaces the base fallback to the teacher hooks. Passed
 * students outside the student book, and non-student viewers who reach the same hook, also get the
 * make-points animation and the medal.
 */
using UnityEngine;

using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class ClosedGradableResultModule : ActivityResultModule
    {
        public ClosedGradableResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {

        }

        protected override void ConfigureForStudentBookFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
        }

        protected override void ConfigureForStudentBookPassed(ActivityResultVO data)
        {
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
        }

        protected override void ConfigureForStudentPassed(ActivityResultVO data)
        {
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
            Ui.SetMakePointsFields(data.ProgressChanges.AwardedMakePoints);
            Ui.AnimateMakePoints(data.ProgressChanges.PreviousMakePoints, data.ProgressChanges.NewMakePointsTotal);
            Ui.DisplayMedalIcon(data, PassedJustNow);
        }

        protected override void ConfigureForStudentFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
        }
    }
}
