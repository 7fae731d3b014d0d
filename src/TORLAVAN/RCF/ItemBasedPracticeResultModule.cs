/*
 * Results for item-based practice mode. Student-book attempts, passed or failed, show
 * ItemBasedScore/ItemBasedScoreMax; a passed student outside the book also gets the make-points
 * animation and the medal. Failed attempts outside the book and the teacher failed hook show the
 * game-over panel. The teacher passed hook shows the raw Score/MaxScore with the pass title.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class ItemBasedPracticeResultModule : ActivityResultModule
    {
        public ItemBasedPracticeResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentBookFailed(ActivityResultVO data, bool skipped)
        {
            // The skipped flag plays no part in the student book; the failed view matches the
            // passed one.
            ConfigureForStudentBookPassed(data);
        }

        protected override void ConfigureForStudentBookPassed(ActivityResultVO data)
        {
            var result = data.FinalResult;
            Debug.Log(result.Score.ToString() + " vs " + result.ItemBasedScore.ToString() + " " + result.ItemBasedScoreMax.ToString());
            Ui.SetProgressText(result.ItemBasedScore.ToString() + "/" + result.ItemBasedScoreMax.ToString());
        }

        protected override void ConfigureForStudentPassed(ActivityResultVO data)
        {
            ConfigureForStudentBookPassed(data);
            Ui.SetMakePointsFields(data.ProgressChanges.AwardedMakePoints);
            Ui.AnimateMakePoints(data.ProgressChanges.PreviousMakePoints, data.ProgressChanges.NewMakePointsTotal);
            Ui.DisplayMedalIcon(data, PassedJustNow);

            // Configure has already set the title, so a first-time pass overwrites it with the
            // practice-mode title, while later passes keep the title Configure chose.
            if (PassedJustNow)
                Ui.Title.text = LocalisationController.instance.GetString("resultsTitleActivityPracticeMode");
        }

        protected override void ConfigureForStudentFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetGameOver(skipped);
        }

        protected override void ConfigureForTeacherPassed(ActivityResultVO data)
        {
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
            Ui.Title.text = LocalisationController.instance.GetString("resultsTitlePass");
        }

        protected override void ConfigureForTeacherFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetGameOver(skipped);
        }
    }
}
