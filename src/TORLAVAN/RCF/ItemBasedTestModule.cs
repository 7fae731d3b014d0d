/*
 * Sets up an item-based test whose core items go in as one ItemSet without randomizing; teachers
 * add the top bar and then share the student setup.
 */
namespace TORLAVAN.RCF {
  using UnityEngine;

  public class ItemBasedTestModule : ItemBasedModule {
    public ItemBasedTestModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
      CurrentItemSelectionSets.Add(new ItemSet(data.Activity.core));
    }

    protected override void ConfigureForStudent(RCFData data) {
      ShowDoneOrNext(true);
      Debug.Log("<color=cyan>Configured TYPE 6: " +
          data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
    }

    protected override void ConfigureForTeacher(RCFData data) {
      data.CurrentHud.ShowTopBar(true);
      ConfigureForStudent(data);
    }
  }
}
