/*
 * Sets up story reading with no HUD changes: student and teacher setup only log the gradable type
 * and mode.
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  public class StoryReadingModule : StoryModule {
    public StoryReadingModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    protected override void ConfigureForStudent(RCFData data) {
      Debug.Log("<color=cyan>Configured TYPE 8: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      ConfigureForStudent(data);
    }
  }
}
