/*
 * Results for item-based test mode. Student-book attempts show ItemBasedScore/ItemBasedScoreMax
 * whether passed or failed, and a passed student outside the book also starts the test sequence.
 * Both failed hooks outside the student book pass the raw score, the maximum and the set's
 * PassPercentage to SetTestFailed.
 */
using UnityEngine;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

namespace TORLAVAN.RCF
{
    public class ItemBasedTestResultModule : ActivityResultModule
    {
        public ItemBasedTestResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentBookFailed(ActivityResultVO data, bool skipped)
        {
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
            Ui.ShowTestSequence();
        }

        protected override void ConfigureForStudentFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetTestFailed(data.FinalResult.Score, data.FinalResult.MaxScore, data.ActivitySet.PassPercentage);
        }

        /// <summary>
        /// The teacher passed hook replaces the title with the pass title and starts the same test
        /// sequence without score text.
        /// </summary>
        protected override void ConfigureForTeacherPassed(ActivityResultVO data)
        {
            Ui.Title.text = LocalisationController.instance.GetString("resultsTitlePass");
            Ui.ShowTestSequence();
        }

        protected override void ConfigureForTeacherFailed(ActivityResultVO data, bool skipped)
        {
            Ui.SetTestFailed(data.FinalResult.Score, data.FinalResult.MaxScore, data.ActivitySet.PassPercentage);
        }
    }
}
