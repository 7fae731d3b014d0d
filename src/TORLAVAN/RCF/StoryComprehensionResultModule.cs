/*
 * Fills the result screen for story comprehension activities. In every student and student-book
 * case, pass or fail, it shows the score as Score/MaxScore, for example 7/10. Only a passing
 * student also gets the make-points fields set, an animation from the previous to the new
 * make-points total, and the medal icon.
 */
using UnityEngine;

using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class StoryComprehensionResultModule : ActivityResultModule
    {
        public StoryComprehensionResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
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

        /// <summary>
        /// The base module's PassedJustNow flag is passed along to the medal display.
        /// </summary>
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
