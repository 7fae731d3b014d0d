/*
 * Handles non-gradable activities, where the done/next control is the only step forward. In
 * non-game activities students see it appear after a fixed delay, which runs as a coroutine. In
 * game-type activities it appears only when the game raises a won or game-over event. Teachers get
 * no HUD changes here.
 */
namespace TORLAVAN.RCF {
  using System.Collections;
  using UnityEngine;

  // Type 1
  public class NonGradableModule : ActivityModule {
    public NonGradableModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    private IEnumerator ManageNonGradableStudent() {
      // The coroutine runs on CoroutineContext, so it stops if that behaviour is disabled or
      // destroyed before the wait ends.
      yield return new WaitForSeconds(RCFDefaultConfiguration.WaitTimeForNonGradable);
      ShowDoneOrNext(true);
    }

    // ********** Configuration **********
    protected override void ConfigureForStudentBook(RCFData data) {
      // Non-game book activities leave the done/next control as it is.
      if (Data.IsGameType) {
        ShowDoneOrNext(false);
      }

      Debug.Log(
        "<color=cyan>Configured TYPE 1: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForStudent(RCFData data) {
      Debug.Log("<color=cyan>Configured TYPE 1: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
      ShowDoneOrNext(false);
      if (Data.IsGameType) {
        return;
      }
      CoroutineContext.StartCoroutine(ManageNonGradableStudent());
    }

    protected override void ConfigureForTeacher(RCFData data) {
      Debug.Log(
        "<color=cyan>Configured TYPE 1: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    public override void HandleEventRaised(string ev) {
      switch (ev) {
        case "IS_PLAYING":
          ShowDoneOrNext(false);
          break;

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
