/**
 * Contains logic necessary to carry out the different processes of scoring and progression. It uses a strategy
 * pattern to accomplish the different types of scoring existing in the platform.
 */
namespace TORLAVAN.RCF {
  using System.Collections;
  using System.Collections.Generic;
  using TORLAVAN.Model;
  using TORLAVAN.Model.Data.Content;
  using UnityEngine;
  using UnityEngine.UI;

  /// <summary>
  /// Subclasses override the virtual hooks to supply their own scoring and configuration; the base
  /// class gives default scoring (a pass unless the game is over, with a score of 0) and HUD
  /// handling that subclasses can keep.
  /// </summary>
  public abstract class ActivityModule {
    /// <summary>
    /// Carries the values handed to StudentProgressProxy.StoreProgress; the two-argument
    /// constructor leaves Marked false.
    /// </summary>
    public struct ScoreSubmission {
      public readonly bool Passed;
      public readonly bool Marked;
      public readonly int Score;

      public ScoreSubmission(bool passed, int score) {
        Passed = passed;
        Score = score;
        Marked = false;
      }

      public ScoreSubmission(bool passed, bool marked, int score) {
        Passed = passed;
        Marked = marked;
        Score = score;
      }
    }

    protected readonly RCFData Data;
    /// <summary>
    /// This MonoBehaviour runs the module's coroutines, such as WaitAndDone, which
    /// HandleDonePressed starts.
    /// </summary>
    protected MonoBehaviour CoroutineContext;
    protected bool isStudent;
    public virtual int TotalItems { get { return 0; } }

    public virtual bool SubmitAnswerOnEnterKey { get { return true; } }

    /// <summary>
    /// coroutineContext must not be null, because the constructor calls StopCoroutine on it right
    /// away.
    /// </summary>
    public ActivityModule(RCFData data, MonoBehaviour coroutineContext) {
      CoroutineContext = coroutineContext;
      Data = data;
      // Experimental code in the event that non gradable
      // is hidden
      coroutineContext.StopCoroutine("ManageNonGradableStudent");
    }

    // Configuration entry point
    public void Configure(bool isStudent, bool isStudentBook) {
      // isStudent is stored before any Configure hook runs, so the hooks can read it. A teacher
      // always goes to ConfigureForTeacher, whatever isStudentBook is.
      this.isStudent = isStudent;
      if (isStudent) {
        if (isStudentBook) {
          ConfigureForStudentBook(Data);
          return;
        }

        ConfigureForStudent(Data);
        return;
      }

      ConfigureForTeacher(Data);
    }

    /// <summary>
    /// Both buttons are hidden first so that exactly one of Next or Done ends up shown: Next on any
    /// item but the last, Done on the last. Once the game is over, this method changes nothing.
    /// </summary>
    protected void ShowDoneOrNext(bool interactive) {
      if (!Data.GameOver) {
        Data.CurrentHud.SetActive(RCFUIType.Next, false);
        Data.CurrentHud.SetActive(RCFUIType.Done, false);
        if (!Data.IsLastItem) {
          Data.CurrentHud.SetActive(RCFUIType.Next, true);
          Data.CurrentHud.SetInteractable(RCFUIType.Next, interactive);
        } else {
          Data.CurrentHud.SetActive(RCFUIType.Done, true);
          Data.CurrentHud.SetInteractable(RCFUIType.Done, interactive);
        }
      }
    }

    // Code related to button interaction
    public virtual void SetNextAnswerButtonAvailable(bool canHaveSetNextButton) {}
    public virtual void OnLoaded() {}

    // Called when resetting the level
    public virtual void Reset() {}

    // Internal finishing condition
    public virtual void Complete() {}

    /// <summary>
    /// Used by module specific behaviours when trying to determine score
    /// </summary>
    public virtual bool CheckAnswers(ActivityResult result) {
      return true;
    }

    /// <summary>
    /// Determine score acording to current script settings
    /// </summary>
    public virtual ScoreSubmission CalculateScoreSubmission(ActivityResult result) {
      // With GameOver false this gives Passed true and Score 0; with GameOver true it gives Passed
      // false and Score 0.
      return new ScoreSubmission(!Data.GameOver, 0);
    }

    /// <summary>
    /// Required for non item based exercises
    /// </summary>
    public virtual List<string> GetRelevantItems() {
      return new List<string>();
    }

    public virtual ProgressDelta SubmitProgress(
      ActivitySetVO activitySet, ActivityResult resultJson, string responseString, float realTimeElapsed
    ) {
      Debug.Log("<color=blue>Submit Progress: " + responseString + "</color>");
      // Because CalculateScoreSubmission is virtual, a subclass's scoring flows straight into the
      // stored progress.
      ScoreSubmission scoreSubmission = CalculateScoreSubmission(resultJson);
      // A null result stores an item-based maximum of 0 instead of failing.
      var itemBasedScoreMax = resultJson != null ? resultJson.ItemBasedScoreMax : 0;
      return StudentProgressProxy.instance.StoreProgress(
        activitySet, responseString, scoreSubmission.Score, scoreSubmission.Passed, scoreSubmission.Marked,
        realTimeElapsed, itemBasedScoreMax
      );
    }

    public void NextAnswerAvailable(bool available) {
      // This method only ever disables the buttons; passing true leaves the HUD as it is.
      if (!available) {
        if (Data.CurrentHud.ShowAnswersText != null)
          Data.CurrentHud.ShowAnswersText.color = Color.white * 0.5f;
        Data.CurrentHud.SetInteractable(RCFUIType.OneByOne, false);
        Data.CurrentHud.SetInteractable(RCFUIType.All, false);
      }
    }

    // Event handling
    public virtual void HandleStoryPage(bool hasQuestions, bool isCover, bool isFirst,
        bool isLast) {}

    public virtual void HandleNextPressed() {}

    public virtual void HandleTryAgainPressed() {
      // The activity is enabled again before the loader resets it. The HUD then returns to its
      // pre-check state: Check Answers is shown and usable, while Done and Try Again are hidden.
      Data.Loader.EnableActivity();
      Data.Loader.TryAgain();
      Data.CurrentHud.SetActive(RCFUIType.Done, false);
      Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
      Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, true);
      Data.CurrentHud.SetActive(RCFUIType.TryAgain, false);
    }

    public virtual void HandleDonePressed() {
      // Done is made non-interactive first, so pressing it again during the wait cannot start a
      // second WaitAndDone.
      Data.CurrentHud.SetInteractable(RCFUIType.Done, false);
      CoroutineContext.StartCoroutine(WaitAndDone());
    }

    public virtual void HandleCheckAnswersPressed() {
      Data.Loader.CheckAnswers();
    }

    public virtual void HandleShowAllAnwsersPressed() {
      Data.Loader.ShowAnswers();
      Data.CurrentHud.SetInteractable(RCFUIType.OneByOne, false);
      Data.CurrentHud.SetInteractable(RCFUIType.All, false);
      Data.CurrentHud.ShowAnswersText.color = Color.white * 0.5f;
      // Replay becomes available once the answers have been shown, here and after each one-by-one
      // answer.
      Data.CurrentHud.SetInteractable(RCFUIType.Replay, true);
    }

    public virtual void HandleOneByOnePressed() {
      Data.Loader.NextAnswer();
      Data.CurrentHud.SetInteractable(RCFUIType.Replay, true);
    }

    // ********** Configuration **********
    protected virtual void ConfigureForStudentBook(RCFData data) {
      // By default a student book is set up the same way as a normal student activity.
      ConfigureForStudent(data);
    }

    protected virtual void ConfigureForStudent(RCFData data) {}
    protected virtual void ConfigureForTeacher(RCFData data) {}

    public virtual void Restart() {}

    protected virtual void PrepareForDone() {}

    /// <summary>
    /// The steps run in this order: the PrepareForDone hook, then the activity is disabled, then
    /// the coroutine waits WaitTimeForShowAnswers seconds. After the wait, results are requested
    /// only if the data is not already complete.
    /// </summary>
    private IEnumerator WaitAndDone() {
      PrepareForDone();
      Data.Loader.DisableActivity();
      yield return new WaitForSeconds(RCFDefaultConfiguration.WaitTimeForShowAnswers);

      if (!Data.IsComplete) {
        Data.Loader.GetResults();
      }
    }

    public virtual void HandleEventRaised(string ev) {}
  }
}
