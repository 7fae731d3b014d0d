/*
 * Sets up item-based practice from a randomized core pool; teachers get the top bar and otherwise
 * share the student setup, which shows the done/next control.
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  public class ItemBasedPracticeModule : ItemBasedModule {
    public ItemBasedPracticeModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
      RandomizePool(data.Activity.core, CurrentItemSelectionSets);
    }

    protected override void ConfigureForStudent(RCFData data) {
      ShowDoneOrNext(true);
      Debug.Log("<color=cyan>Configured TYPE 4: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      data.CurrentHud.ShowTopBar(true);
      ConfigureForStudent(data);
    }
  }
}
