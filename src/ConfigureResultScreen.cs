/*
 * In the editor only, switches the result screen's sections on and off to preview its layout for a
 * chosen grading type and activity mode. When either inspector value changes, Update resets the
 * sections to a baseline and then enables the set for the first matching case. In play mode the
 * component removes itself in Awake.
 */
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;
using static TORLAVAN.Model.Data.Content.ActivitySetVO;
using static TORLAVAN.Model.Data.Content.ActivityVO;

[ExecuteInEditMode]
public class ConfigureResultScreen : MonoBehaviour
{
  [SerializeField]
  private GradableType gradableType;
  [SerializeField]
  private ActivityMode previewMode;

  [SerializeField]
  private Transform userInfo;
  [SerializeField]
  private Transform gameOver;
  [SerializeField]
  private Transform skipped;
  [SerializeField]
  private Transform mainScore;
  [SerializeField]
  private Transform progressScore;
  [SerializeField]
  private Transform medal;
  [SerializeField]
  private Transform medalProgressArea;
  [SerializeField]
  private Transform teacherWillGrade;
  [SerializeField]
  private Transform subScore;
  [SerializeField]
  private Transform highScore;
  [SerializeField]
  private Transform buttons;
  [SerializeField]
  private GameObject medalsRoot;
  [SerializeField]
  private Button _buttonReplay;
  [SerializeField]
  private Button _buttonMenu;
  [SerializeField]
  private Button _buttonContinue;

  /// <summary>
  /// The last applied values, so the layout is rebuilt once per change, not every frame. They start
  /// equal to the default field values, so nothing is applied until one of the two changes.
  /// </summary>
  private ActivityMode cachedPreviewMode;
  private GradableType cachedGradableType;

  private void Awake()
  {
    //prevents this script from surviving after it has done its work on building the editor.
    if (Application.isPlaying)
    {
      Destroy(this);
    }
  }

  void Update()
  {    
    // && binds tighter than ||, so this returns either when nothing changed or whenever the game
    // is playing.
    if(cachedPreviewMode == previewMode && cachedGradableType == gradableType || Application.isPlaying)
    {
      return;
    }

    cachedPreviewMode = previewMode;
    cachedGradableType = gradableType;

    // Baseline: user info and buttons on and most sections off; the branches below only switch
    // sections on.
    userInfo.gameObject.SetActive(true);
    gameOver.gameObject.SetActive(false);
    skipped.gameObject.SetActive(false);
    mainScore.gameObject.SetActive(false);
    progressScore.gameObject.SetActive(false);
    subScore.gameObject.SetActive(false);
    medal.gameObject.SetActive(false);
    medalProgressArea.gameObject.SetActive(false);
    highScore.gameObject.SetActive(false);
    medalsRoot.SetActive(false);
    buttons.gameObject.SetActive(true);
    _buttonContinue.interactable = true;
    _buttonMenu.interactable = true;
    _buttonReplay.interactable = true;

    // The grading type is tested before the mode, so OpenGradable wins over any mode, and
    // ClosedGradable shares the StoryComprehension layout.
    if (cachedGradableType == GradableType.OpenGradable)
    {
      teacherWillGrade.gameObject.SetActive(true);
      medal.gameObject.SetActive(true);
    }
    else if (cachedGradableType == GradableType.ClosedGradable || cachedPreviewMode == ActivityMode.StoryComprehension)
    {
      progressScore.gameObject.SetActive(true);
      medal.gameObject.SetActive(true);
    }
    else if (cachedPreviewMode == ActivityMode.ItemBasedPractice)
    {
      progressScore.gameObject.SetActive(true);
      medal.gameObject.SetActive(true);
    }
    else if (cachedPreviewMode == ActivityMode.ItemBasedChallenge)
    {
      // Challenge is the only case that shows the high score, the medal row and the progress area
      // instead of the single medal.
      highScore.gameObject.SetActive(true);
      progressScore.gameObject.SetActive(true);
      medalsRoot.SetActive(true);
      medalProgressArea.gameObject.SetActive(true);
    }
    else if (cachedPreviewMode == ActivityMode.ItemBasedTest)
    {
      progressScore.gameObject.SetActive(true);
      subScore.gameObject.SetActive(true);
      medal.gameObject.SetActive(true);
    }

    Debug.Log(cachedPreviewMode);
  }
}
