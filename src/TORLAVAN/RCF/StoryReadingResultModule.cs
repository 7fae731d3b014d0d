/*
 * Result module for story reading: when a student passes, it fills in the awarded make points,
 * animates the total from the previous value to the new one and shows the medal.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;

using UnityEngine;

namespace TORLAVAN.RCF
{
    public class StoryReadingResultModule : ActivityResultModule
    {
        public StoryReadingResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
            : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentPassed(ActivityResultVO data)
        {
            Ui.SetMakePointsFields(data.ProgressChanges.AwardedMakePoints);
            // The returned YieldInstructions are discarded, so the medal call does not wait for
            // the points animation.
            Ui.AnimateMakePoints(data.ProgressChanges.PreviousMakePoints, data.ProgressChanges.NewMakePointsTotal);
            Ui.DisplayMedalIcon(data, PassedJustNow);
        }
    }
}
