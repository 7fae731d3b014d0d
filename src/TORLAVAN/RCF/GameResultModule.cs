/*
 * Fills in the result screen for a student who passed a game: it shows the awarded make points,
 * animates the total from the previous value to the new one, and displays a medal icon that
 * reflects PassedJustNow.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Student.View;

using UnityEngine;

namespace TORLAVAN.RCF
{
    public class GameResultModule : ActivityResultModule
    {
        public GameResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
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
