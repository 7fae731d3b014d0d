/**
 * Game/Quiz framework
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  /// <summary>
  /// Game modules leave Done/Next to the game itself: it starts hidden for game-type sets and is
  /// then toggled by events from the game.
  /// </summary>
  public class GameModule : ActivityModule {
    public GameModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    protected override void ConfigureForStudentBook(RCFData data) {
      if (Data.IsGameType) {
        ShowDoneOrNext(false);
      }

      Debug.Log(
        "<color=cyan>Configured TYPE 10: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForStudent(RCFData data) {
      if (Data.IsGameType) {
        ShowDoneOrNext(false);
      }

      Debug.Log("<color=cyan>Configured TYPE 10: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    /// <summary>
    /// Teachers get no Done/Next change here, only the log line.
    /// </summary>
    protected override void ConfigureForTeacher(RCFData data) {
      Debug.Log("<color=cyan>Configured TYPE 10: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    /// <summary>
    /// IS_PLAYING hides Done/Next; the won and game-over screens show it again; any other event
    /// leaves it as it is.
    /// </summary>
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
