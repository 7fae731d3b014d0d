/*
 * Plays item-based activities one item at a time: each item is picked, recorded as a ScoredItem
 * and played through Data.Loader, and Next checks it, waits and plays the next one. Challenge mode
 * draws from a ladder of ItemSet pools, climbing on runs of correct answers and dropping back on
 * mistakes; test and practice modes read items by index from the current pool. The pools must be
 * filled, for example with RandomizePool, before OnLoaded or Restart play the first item.
 */
namespace TORLAVAN.RCF {
  using System.Collections;
  using System.Collections.Generic;
  using TORLAVAN.Model.Data.Content;
  using UnityEngine;

  public class ItemBasedModule : ActivityModule {
    /// <summary>
    /// Counts correct answers in the current pool since the last climb; this count sets the chance
    /// to climb.
    /// </summary>
    protected int CScore;
    protected int CurrentPool;
    protected string CurrentItem;
    public override int TotalItems { get { return GetRelevantItems().Count; } }
    protected List<ItemSet> CurrentItemSelectionSets = new List<ItemSet>();

    public ItemBasedModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    public override void Restart() {
      PlayNextItem();
    }

    public override void OnLoaded() {
      PlayNextItem();
    }

    public override void HandleNextPressed() {
      Data.CurrentHud.SetInteractable(RCFUIType.Next, false);
      CoroutineContext.StartCoroutine(WaitAndPlayNext());
    }

    private IEnumerator WaitAndPlayNext() {
      Data.Loader.CheckAnswersItemBased(CurrentItem);
      Data.Loader.DisableActivity();
      yield return new WaitForSeconds(RCFDefaultConfiguration.WaitTimeForShowAnswers);

      if (!Data.IsComplete) {
        PlayNextItem();
      }
    }

    protected override void PrepareForDone() {
      Data.Loader.CheckAnswersItemBased(CurrentItem);
    }

    /// <summary>
    /// On a pass CScore rises and the module climbs one pool with chance CScore/OriginalCount,
    /// unless it is already on the last pool. In a pool of 4, the second correct answer gives 2/4,
    /// a 50% chance, and a climb resets CScore. A mistake on pool 0 only lowers CScore, not below
    /// 0; higher up it drops one pool.
    /// </summary>
    private void UpdatePools(bool passed) {
      bool hasGrowingPoool = CurrentItemSelectionSets[CurrentPool].CurrentCount > 0;
      bool isLastPool = CurrentPool >= CurrentItemSelectionSets.Count - 1;

      if (passed) {
        CScore++;
        if (Random.value < (float)CScore / (float)CurrentItemSelectionSets[CurrentPool].OriginalCount &&
            !isLastPool) {
          CScore = 0;
          CurrentPool++;
        }
        // Force to end
        else if (!hasGrowingPoool) {
          CurrentItemSelectionSets[CurrentPool].ResetPool(CurrentItem);
        }
      } else {
        if (CurrentPool == 0) {
          CScore = Mathf.Max(0, CScore - 1);
          return;
        }
        CurrentPool--;
        if (!hasGrowingPoool) {
          CurrentItemSelectionSets[CurrentPool].ResetPool(CurrentItem);
        }
      }
    }

    /// <summary>
    /// If the current pool is empty, UpdatePools(true) climbs or refills as if after a correct
    /// answer, which also raises CScore, and one more pop is tried; the result can still be null.
    /// </summary>
    public string CalculateNextItemChallenge() {
      Data.Loader.ResetAnswers();
      string item = CurrentItemSelectionSets[CurrentPool].Pick();

      if (item == null) {
        UpdatePools(true);
        item = CurrentItemSelectionSets[CurrentPool].Pick();
      }

      return item;
    }

    public string CalculateNextItemTestAndPractice(int item) {
      if (item < Data.TotalItemCount && CurrentPool < CurrentItemSelectionSets.Count) {
        return CurrentItemSelectionSets[CurrentPool].Items[item];
      }

      return null;
    }

    public override List<string> GetRelevantItems() {
      List<string> result = new List<string>();
      foreach (var itemSet in CurrentItemSelectionSets) {
        result.AddRange(itemSet.Original);
      }
      return result;
    }

    protected void RandomizePool(IList<string> srcPool, List<ItemSet> poolSet) {
      var poolCopy = new List<string>(srcPool);
      var randomized = new List<string>(poolCopy.Count);
      while (poolCopy.Count > 0) {
        int idx = Random.Range(0, poolCopy.Count);
        randomized.Add(poolCopy[idx]);
        poolCopy.RemoveAt(idx);
      }
      if (randomized.Count > 0)
        poolSet.Add(new ItemSet(randomized));
    }

    /// <summary>
    /// Only full marks pass, so 3 of 4 fails. Lives are only taken when StartLives is positive, and
    /// reaching 0 lives ends the game and requests the results.
    /// </summary>
    public override bool CheckAnswers(ActivityResult result) {
      bool passed = result.Score >= result.MaxScore;

      if (Data.ScoredItems.Count > 0) {
        Data.ScoredItems[Data.ScoredItems.Count - 1].ItemState =
            passed ? ScoredItem.State.Pass : ScoredItem.State.Fail;
        Data.ScoredItems[Data.ScoredItems.Count - 1].Count = result.MaxScore;
      }

      // Item based
      if (Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge) {
        if (passed) {
          Data.IncrementScore();
          Data.CurrentHud.ForceUpdate();
        }
        UpdatePools(passed);
      }

      if (Data.StartLives > 0 && !passed) {
        Data.LoseLive();
        Data.CurrentHud.ForceUpdate();
        Data.GameOver = Data.Lives <= 0;
        if (Data.GameOver) {
          Data.Loader.GetResults();
        }
      }

      return passed;
    }

    public override ScoreSubmission CalculateScoreSubmission(ActivityResult result) {
      var itemBasedScoreMax = result.ItemBasedScoreMax;
      var itemBasedScore = result.ItemBasedScore;
      // Running out of time counts as a pass. Otherwise RCFDefaultConfiguration.Passed must accept
      // the item-based score and the game must not be over. The submission carries ItemBasedScore,
      // not Score.
      var passed = Data.OutOfTime ||
        (RCFDefaultConfiguration.Passed(itemBasedScore, itemBasedScoreMax) && !Data.GameOver);
      Debug.Log(result.Score + " vs " + result.ItemBasedScore + " " + result.ItemBasedScoreMax);
      return new ScoreSubmission(passed, itemBasedScore);
    }

    protected void PlayNextItem() {
      Data.Loader.EnableActivity();
      CurrentItem = Data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge
          ? CalculateNextItemChallenge()
          : CalculateNextItemTestAndPractice(Data.StartedItemCount);
      // StartedItemCount is read before its increment, so the first item uses index 0; with 5
      // items, the fifth call sees 4 >= 4 and is the last item. Challenge mode never has a last
      // item. The count rises even when no item is found, but only a real item is recorded and
      // played.
      Data.IsLastItem = Data.ActivitySet.Mode != ActivitySetVO.ActivityMode.ItemBasedChallenge &&
          (Data.StartedItemCount >= Data.TotalItemCount - 1);
      ShowDoneOrNext(true);
      Data.StartedItemCount++;

      if (CurrentItem != null) {
        Data.ScoredItems.Add(new ScoredItem(CurrentItem));
        Data.CurrentHud.ForceUpdate();
        Data.Loader.PlayItem(CurrentItem);
      }
    }
  }
}
