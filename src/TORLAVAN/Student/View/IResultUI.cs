/*
 * The results screen as the result modules drive it. Methods that return a YieldInstruction start
 * a display that a caller can yield on in a coroutine, and void methods only set what the screen
 * shows.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// The results screen as the result modules drive it.
    /// </summary>
    public interface IResultUI
    {
        Text Title { get; }
        Text OGMessage { get; }

        YieldInstruction DisplayMedalIcon(ActivityResultVO result, bool passedJustNow);
        /// <summary>
        /// StoryReadingResultModule passes the previous make-points total as startValue and the new
        /// total as targetValue.
        /// </summary>
        YieldInstruction AnimateMakePoints(int startValue, int targetValue);
        void SetMakePointsFields(int makePoints);
        void SetProgressText(string text);
        void DisableContinue();
        void DisableRetry();
        void SetGameOver(bool skipped);
        void EnableHighscore(string scoreText);
        void SetHighscoreMedal(ActivitySetVO activity);
        void SetTestFailed(int correctItems, int totalAnswered, float passPercentage);
        YieldInstruction ShowChallengeSequence();
        YieldInstruction ShowTestSequence();
    }
}
