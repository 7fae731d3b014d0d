/*
 * Drives answer-key activities. For teachers it shows the top bar, the replay, all and one-by-one
 * controls and the show-answers text. For students it hides Done/Next and, unless the set is a
 * game type, starts a coroutine on CoroutineContext that shows it again after a fixed wait. Reset
 * re-enables those HUD controls and restores the show-answers text colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace TORLAVAN.RCF
{
    public class AnswerKeyModule : ActivityModule
    {
        public AnswerKeyModule(RCFData data, MonoBehaviour coroutineContext) : base(data, coroutineContext) { }

        public override void OnLoaded()
        {
        }

        public override void Reset()
        {
            Data.CurrentHud.SetInteractable(RCFUIType.OneByOne, true);
            Data.CurrentHud.SetInteractable(RCFUIType.All, true);
            Data.CurrentHud.SetInteractable(RCFUIType.Replay, true);

            // The show-answers text is optional here, so its colour is only reset when the HUD has
            // one.
            if (Data.CurrentHud.ShowAnswersText != null)
            {
                Data.CurrentHud.ShowAnswersText.color = Color.black;
            }
        }

        protected override void ConfigureForTeacher(RCFData data)
        {
            data.CurrentHud.ShowTopBar(true);
            data.CurrentHud.SetActive(RCFUIType.Replay, true);
            data.CurrentHud.SetInteractable(RCFUIType.Replay, true);
            data.CurrentHud.SetActive(RCFUIType.All, true);
            data.CurrentHud.SetInteractable(RCFUIType.OneByOne, true);
            data.CurrentHud.ShowAnswersText.gameObject.SetActive(true);

            Debug.Log("<color=cyan>Configured TYPE 9: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
        }

        protected override void ConfigureForStudent( RCFData data)
        {
            Debug.Log("<color=cyan>Configured TYPE 9: " + data.Activity.gradableType + " " + data.ActivitySet.Mode + "</color>");
            ShowDoneOrNext(false);

            if (Data.IsGameType)
            {
                return;
            }
            CoroutineContext.StartCoroutine(ManageNonGradableStudent());
        }

        /// <summary>
        /// Done/Next reappears only after RCFDefaultConfiguration.WaitTimeForNonGradable seconds;
        /// the coroutine runs on CoroutineContext, so it ends with that object.
        /// </summary>
        IEnumerator ManageNonGradableStudent()
        {
            yield return new WaitForSeconds(RCFDefaultConfiguration.WaitTimeForNonGradable);
            ShowDoneOrNext(true);
        }
    }
}
