/**
 * Handles free input exercises. Not scored.
 */
namespace TORLAVAN.RCF {
  using TORLAVAN.Model.Data.Content;
  using UnityEngine;
  using TORLAVAN.Model.Data;

  // Type 3
  public class OpenGradableModule : ActivityModule {
    /// <summary>
    /// Pressing Enter does not submit the free text answer.
    /// </summary>
    public override bool SubmitAnswerOnEnterKey => false;

    public OpenGradableModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {}

    // ********** Configuration **********
    protected override void ConfigureForStudent(RCFData data) {
      // Done/next is shown as soon as the activity is configured.
      ShowDoneOrNext(true);
      Debug.Log("<color=cyan>Configured TYPE 3: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      ConfigureForStudent(data);
    }

    /// <summary>
    /// The ActivityResult is ignored; only the raw response text and the elapsed time are sent,
    /// with the standard display mode.
    /// </summary>
    public override ProgressDelta SubmitProgress(ActivitySetVO activitySet, ActivityResult resultJson,
        string responseString, float realTimeElapsed) {
      return StudentProgressProxy.instance.SubmitOpenGradable(activitySet, responseString, realTimeElapsed,
          ActivityResultVO.DisplayMode.Standard);
    }
  }
}
