/*
 * Results for open-gradable activities, overriding only the passed hook that students outside the
 * student book and non-student viewers reach. It turns off retry and left-aligns the title, then
 * shows either the make points and medal or the sent title and message.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public class OpenGradableResultModule : ActivityResultModule
    {
        public OpenGradableResultModule(IResultUI ui, ActivityResultVO data, MonoBehaviour coroutineContext)
             : base(ui, data, coroutineContext)
        {
        }

        protected override void ConfigureForStudentPassed(ActivityResultVO data)
        {
            base.ConfigureForStudentPassed(data);
            Ui.DisableRetry();
            Ui.Title.alignment = TextAnchor.MiddleLeft;
            // Any display mode other than ShowPoints sets the sent title and message, whatever
            // title Configure chose.
            if (data.displayMode == ActivityResultVO.DisplayMode.ShowPoints)
            {
                Ui.SetMakePointsFields(data.ProgressChanges.AwardedMakePoints);
                Ui.AnimateMakePoints(data.ProgressChanges.PreviousMakePoints, data.ProgressChanges.NewMakePointsTotal);
                Ui.DisplayMedalIcon(data, PassedJustNow);
            } else
            {
                Ui.Title.text = LocalisationController.instance.GetString("resultActivitySent");
                Ui.OGMessage.text = LocalisationController.instance.GetString("resultActivitySentMsg");
            }
        }
    }
}
