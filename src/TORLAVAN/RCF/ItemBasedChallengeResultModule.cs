/*
 * Results for item-based challenge mode. In the student book, passed and failed attempts alike
 * show ItemBasedScore/ItemBasedScoreMax. A passed student outside the book gets the same text plus
 * the challenge sequence. A failed one sees the game-over panel, the current highscore from
 * StudentProgressProxy and the highscore medal. The teacher hooks show the raw Score/MaxScore and
 * pick the title by score.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class ItemBasedChallengeResultModule : ActivityResultModule
    {
        public ItemBasedChallengeResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentBookFailed(ActivityResultVO data, bool skipped)
        {
            // Whether skipped or not, a failed student-book attempt shows the same item-based
            // score as a passed one.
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
            Ui.ShowChallengeSequence();
        }

        protected override void ConfigureForStudentFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetGameOver(skipped);
            Ui.EnableHighscore(StudentProgressProxy.instance.GetCurrentHighscore(data.ActivitySet).ToString());
            Ui.SetHighscoreMedal(data.ActivitySet);
        }

        protected override void ConfigureForTeacherPassed(ActivityResultVO data)
        {
            // The title set by Configure is replaced here: a score of 2 or below, such as 2, gives
            // the improve-score title, while 3 or more gives the pass title.
            if (data.FinalResult.Score <= 2)
            {
                Ui.Title.text = LocalisationController.instance.GetString("resultsTitleImproveScore");
            }
            else
            {
                Ui.Title.text = LocalisationController.instance.GetString("resultsTitlePass");
            }

            Ui.EnableHighscore(StudentProgressProxy.instance.GetCurrentHighscore(data.ActivitySet).ToString());
            Ui.SetProgressText(data.FinalResult.Score.ToString() + "/" + data.FinalResult.MaxScore.ToString());
        }

        protected override void ConfigureForTeacherFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetGameOver(skipped);
        }
    }
}
