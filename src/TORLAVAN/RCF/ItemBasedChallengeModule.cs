/*
 * Sets up an item-based challenge with no fixed item count. It draws randomized items from four
 * content pools and stops the HUD timer when the run completes.
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  public class ItemBasedChallengeModule : ItemBasedModule {
    public override int TotalItems {
      // int.MaxValue stands for no upper limit on items.
      get { return int.MaxValue; }
    }

    public ItemBasedChallengeModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
      // All four pools feed the same selection-set list, in the order core, extension, challenge,
      // challenge2.
      RandomizePool(data.Activity.core, CurrentItemSelectionSets);
      RandomizePool(data.Activity.extension, CurrentItemSelectionSets);
      RandomizePool(data.Activity.challenge, CurrentItemSelectionSets);
      RandomizePool(data.Activity.challenge2, CurrentItemSelectionSets);
    }

    // Finishing condition
    public override void Complete() {
      Data.CurrentHud.StopTimer();
    }

    protected override void ConfigureForStudent(RCFData data) {
      ShowDoneOrNext(true);
      Debug.Log("<color=cyan>Configured TYPE 5: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      // Teachers lose the pause button and then share the student setup.
      data.CurrentHud.SetActive(RCFUIType.Pause, false);
      data.CurrentHud.ShowTopBar(true);
      ConfigureForStudent(data);
    }
  }
}
