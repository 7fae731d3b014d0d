/*
 * Drives the activity HUD for story pages. HandleStoryPage decides which HUD controls each page
 * shows, and the check-answers and done handlers pass the work on to Data.Loader.
 * storyQuestionActive is set on every page, so HandleDonePressed can tell whether the current page
 * has questions.
 */
namespace TORLAVAN.RCF {
  using System.Collections;
  using UnityEngine;

  public abstract class StoryModule : ActivityModule {
    protected bool storyQuestionActive;

    public StoryModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) {
    }

    // Event handling
    public override void HandleStoryPage(bool hasQuestions, bool isCover, bool isFirstPage, bool isLastPage) {
      storyQuestionActive = hasQuestions;
      Data.IsLastItem = isLastPage;
      // CheckAnswers starts disabled on every page. Only the branch for a page with questions that
      // is not a student's last page turns it back on.
      Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);

      // Decide next or done
      if (hasQuestions) {
        // Last item case
        if (isLastPage && isStudent) {
          Data.CurrentHud.ShowTopBar(true);
          ShowDoneOrNext(true);
          Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, false);
        } else {
          Data.CurrentHud.SetInteractable(RCFUIType.All, true);
          Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, true);
          Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, true);
        }
      } else {
        // Page with no questions
        if (!isStudent && !isLastPage) {
          // A non-student on a page without questions that is not the last one gets locked input
          // and sees the saved user answers.
          Data.CurrentHud.SetInteractable(RCFUIType.All, false);
          Data.Loader.ShowUserAnswers();
        } else {
          if (isStudent & isLastPage) {
            ShowDoneOrNext(true);
            Data.CurrentHud.SetActive(RCFUIType.CheckAnswers, false);
          }
        }
      }
    }

    public override void HandleCheckAnswersPressed() {
      Data.Loader.CheckAnswers();
      Data.CurrentHud.SetInteractable(RCFUIType.CheckAnswers, false);
    }

    public override void HandleDonePressed() {
      // A page with questions has its answers checked first, and results come only after the wait
      // in WaitAndDoneStory. Otherwise results are requested at once.
      if (storyQuestionActive) {
        Data.Loader.CheckAnswers();
        Data.CurrentHud.SetInteractable(RCFUIType.Done, false);
        CoroutineContext.StartCoroutine(WaitAndDoneStory());
      } else {
        Data.Loader.DisableActivity();
        Data.Loader.GetResults();
      }
    }

    /// <summary>
    /// DisableActivity runs before the wait, so input stays blocked for the whole
    /// WaitTimeForShowAnswers seconds until GetResults.
    /// </summary>
    private IEnumerator WaitAndDoneStory() {
      Data.Loader.DisableActivity();
      yield return new WaitForSeconds(RCFDefaultConfiguration.WaitTimeForShowAnswers);

      Data.Loader.GetResults();
    }
  }
}
