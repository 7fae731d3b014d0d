/*
 * Runs a closed gradable activity. It turns an ActivityResult into a pass/fail score submission,
 * drives the check, try-again and replay buttons after each check, and sets up the HUD separately
 * for students and teachers. The one-by-one button choice lives in canHaveSetNextButton: it is
 * copied from the previous closed gradable module at construction and reapplied by Restart.
 * Game-type activities skip most of the HUD setup and rely on HandleEventRaised to toggle the
 * done/next control.
 */
namespace TORLAVAN.RCF {
  using TORLAVAN.Model.Data.Content;
  using UnityEngine;

  public class ClosedGradableModule : ActivityModule {
    /// <summary>
    /// Set by CheckAnswers when the score is below the maximum; it decides which buttons are shown.
    /// </summary>
    private bool stillWrong;

    // ********** Game **********
    private bool canHaveSetNextButton;

    /// <summary>
    /// When the context is an RCFActivitySetController whose current module is also closed
    /// gradable, that module's one-by-one choice carries over to this new module.
    /// </summary>
    public ClosedGradableModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
      RCFActivitySetController rcfActivitySetController = coroutineContext as RCFActivitySetController;
      if (rcfActivitySetController != null) {
        ClosedGradableModule otherClosedGradable = rcfActivitySetController.CurrentModule as ClosedGradableModule;
        if (otherClosedGradable != null) {
          canHaveSetNextButton = otherClosedGradable.canHaveSetNextButton;
        }
      }
    }

    public override ScoreSubmission CalculateScoreSubmission(ActivityResult result) {
      int maxScore = result.MaxScore;
      int score = result.Score;
      // Passes whenever the set runs with no activity controls, so 0 of 10 still passes there;
      // otherwise RCFDefaultConfiguration.Passed decides.
      return new ScoreSubmission(Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.NoActivityControls ||
          RCFDefaultConfiguration.Passed(score, maxScore), score);
    }

    public override bool CheckAnswers(ActivityResult result) {
      stillWrong = result.Score < result.MaxScore;
      Data.CurrentHud.SetActive(RCFUIType.Replay, true);
      Data.CurrentHud.SetInteractable(RCFUIType.Replay, true);

      // For 3 of 5, CheckAnswers is hidden, TryAgain is shown and false is returned; for 5 of 5,
      // CheckAnswers stays visible but disabled and true is returned.
      if (stillWrong) {
        // Buttons
        Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, false);
        Data.CurrentHud.SetActive(RCFUIType.TryAgain, true);
      } else {
        Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);
      }

      // isStudent is set in ConfigureForStudent, and only for non-game activities.
      if (isStudent) {
        ShowDoneOrNext(true);
      }

      return !stillWrong;
    }

    // ********** Game **********
    public override void SetNextAnswerButtonAvailable(bool canHaveSetNextButton) {
      // Students never get the one-by-one button; for other users the choice is stored so Restart
      // can reapply it.
      if (!TORLAVAN.Model.UserProxy.instance.IsStudent) {
        this.canHaveSetNextButton = canHaveSetNextButton;
        Data.CurrentHud.SetActive(RCFUIType.OneByOne, canHaveSetNextButton);
      }
    }

    public override void Restart() {
      SetNextAnswerButtonAvailable(canHaveSetNextButton);
    }

    public override void Reset() {
      Data.CurrentHud.SetInteractable(RCFUIType.OneByOne, true);
      Data.CurrentHud.SetInteractable(RCFUIType.All, true);
      if (Data.CurrentHud.ShowAnswersText != null)
        Data.CurrentHud.ShowAnswersText.color = Data.CurrentPointsAvailable > 1 ? Color.black : Color.white * 0.5f;

      Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, true);
    }

    // ********** Configuration **********
    protected override void ConfigureForStudent(RCFData data) {
      if (Data.IsGameType) {
        ShowDoneOrNext(false);
        return;
      }

      isStudent = true;
      data.CurrentHud.SetActive(RCFUIType.Replay, true);
      data.CurrentHud.SetInteractable(RCFUIType.Replay, true);

      data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      // Pressing check answers hides the button and disables the activity through the loader.
      data.CurrentHud.SubscribeListener(RCFUIType.CheckAnswers, () => {
        data.CurrentHud.SetActive(RCFUIType.CheckAnswers, false);
        data.Loader.DisableActivity();
      });
      Debug.Log(
        "<color=cyan>Configured TYPE 2: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      if (Data.IsGameType) {
        return;
      }
      // Shared functionality with student
      data.CurrentHud.ShowTopBar(true);

      // Display
      data.CurrentHud.SetActive(RCFUIType.Replay, true);
      data.CurrentHud.SetInteractable(RCFUIType.Replay, true);

      // Teacher specific
      data.CurrentHud.SetActive(RCFUIType.All, true);
      data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      data.CurrentHud.ShowAnswersText.gameObject.SetActive(true);
      Debug.Log(
        "<color=cyan>Configured TYPE 2: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    public override void HandleEventRaised(string ev) {
      switch (ev) {
        case "IS_PLAYING":
          ShowDoneOrNext(false);
          break;

        // Only the won and game-over screens show done/next; all other events are ignored.
        default:
          if (ev == "IS_GAME_WON_SCREEN" ||
              ev == "IS_GAME_OVER_SCREEN") {
            ShowDoneOrNext(true);
          }
          break;
      }
    }
  }
}
