/*
 * Configures story comprehension. The check answers button is visible but disabled, both at setup
 * and on Reset, and teachers also get a disabled show-answers button. A result passes only if the
 * game is not over and RCFDefaultConfiguration.Passed accepts the score.
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  // Type 8 - teacher
  public class StoryComprehensionModule : StoryModule {
    public StoryComprehensionModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    public override void Reset() {
      // Shared functionality with student
      Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      // Reset puts back the same disabled state that the configure methods set.
      Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);
    }

    public override ScoreSubmission CalculateScoreSubmission(ActivityResult result) {
      int score = result.Score;
      // GameOver overrides the score, so even a full score fails once the game is over.
      return new ScoreSubmission(!Data.GameOver && RCFDefaultConfiguration.Passed(result.Score, result.MaxScore),
          score);
    }

    protected override void ConfigureForStudent(RCFData data) {
      // Top bar
      data.CurrentHud.ShowTopBar(true);
      data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);
      Debug.Log("<color=cyan>Configured TYPE 8: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      // Top bar
      data.CurrentHud.ShowTopBar(true);
      data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);

      // Shared functionality with cover
      data.CurrentHud.SetActive(RCFUIType.All, true);
      // The All button is shown but disabled and labelled Show answers.
      data.CurrentHud.SetInteractable(RCFUIType.All, false);
      data.CurrentHud.SetButtonAllText("Show answers");

      Debug.Log("<color=cyan>Configured TYPE 8: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }
  }
}
