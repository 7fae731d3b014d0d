/*
 * Picks the module that runs an activity, and the module that shows its result, from the content
 * data. One factory method builds the activity module from RCFData and the other builds the result
 * module from an ActivityResultVO. Both test the activity's gradable type first, then the set's
 * mode, then the answer-key type, and return the first match or null when none applies. The
 * MonoBehaviour is passed unchanged to every constructor as its coroutine host.
 */
using UnityEngine;

using TORLAVAN.RCF;
using TORLAVAN.Student.View;
using TORLAVAN.Model.Data.Content;

public static class ModuleFactory
{
    /// <summary>
    /// The order of the checks decides which module wins. An activity whose gradableType is
    /// OpenGradable inside a set whose Mode is StoryReading yields an OpenGradableModule, because
    /// the four gradable checks run before any mode check.
    /// </summary>
    public static ActivityModule CreateActivityModule(RCFData data, MonoBehaviour coroutineContext)
    {
        if(data.Activity.gradableType == ActivityVO.GradableType.NonGradable)
        {
            return new NonGradableModule(data, coroutineContext);
        }

        if(data.Activity.gradableType == ActivityVO.GradableType.ClosedGradable)
        {
            return new ClosedGradableModule(data, coroutineContext);
        }

        if(data.Activity.gradableType == ActivityVO.GradableType.OpenGradable)
        {
            return new OpenGradableModule(data, coroutineContext);
        }

        if(data.Activity.gradableType == ActivityVO.GradableType.Game)
        {
            return new GameModule(data, coroutineContext);
        }


        // Mode is consulted only when gradableType matched none of the four kinds above.
        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice)
        {
            return new ItemBasedPracticeModule(data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge)
        {
            return new ItemBasedChallengeModule(data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest)
        {
            return new ItemBasedTestModule(data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.StoryReading)
        {
            return new StoryReadingModule(data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.StoryComprehension)
        {
            return new StoryComprehensionModule(data, coroutineContext);
        }

        // AnswerKey is tested after the modes, so an AnswerKey activity in a StoryComprehension
        // set gets a StoryComprehensionModule.
        if(data.Activity.gradableType == ActivityVO.GradableType.AnswerKey)
        {
            return new AnswerKeyModule(data, coroutineContext);
        }

        // Null means an unsupported combination, so callers must check for it before using the
        // module.
        return null;
    }

    /// <summary>
    /// Reads the type from the set's first activity only, so the set needs at least one entry; an
    /// empty collection throws on the index.
    /// </summary>
    public static ActivityResultModule CreateActivityResultModule(IResultUI resultUI, TORLAVAN.Model.Data.ActivityResultVO data, MonoBehaviour coroutineContext)
    {
        if (data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.NonGradable)
        {
            return new NonGradableResultModule(resultUI, data, coroutineContext);
        }

        if(data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.ClosedGradable)
        {
            return new ClosedGradableResultModule(resultUI, data, coroutineContext);
        }

        if(data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.OpenGradable)
        {
            return new OpenGradableResultModule(resultUI, data, coroutineContext);
        }

        if(data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.Game)
        {
            return new GameResultModule(resultUI, data, coroutineContext);
        }

        // Uses the same order as the activity factory, so gradable type again outranks the set's
        // mode.
        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice)
        {
            return new ItemBasedPracticeResultModule(resultUI, data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge)
        {
            return new ItemBasedChallengeResultModule(resultUI, data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest)
        {
            return new ItemBasedTestResultModule(resultUI, data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.StoryReading)
        {
            return new StoryReadingResultModule(resultUI, data, coroutineContext);
        }

        if (data.ActivitySet.Mode == ActivitySetVO.ActivityMode.StoryComprehension)
        {
            return new StoryComprehensionResultModule(resultUI, data, coroutineContext);
        }

        if(data.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.AnswerKey)
        {
            return new AnswerKeyResultModule(resultUI, data, coroutineContext);
        }

        // Null again means no matching result module.
        return null;
    }
}
