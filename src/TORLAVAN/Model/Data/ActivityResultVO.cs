using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using System.Collections.Generic;

namespace TORLAVAN.Model.Data
{
    /// <summary>
    /// Immutable once built. The lists and objects passed in are kept as given, not copied.
    /// </summary>
    public sealed class ActivityResultVO
    {
        public readonly ActivitySetVO ActivitySet;
        public readonly bool Passed;
        public readonly ProgressDelta ProgressChanges;
        public readonly ActivityResult FinalResult;
        public readonly List<ScoredItem> ScoredItems;
        /// <summary>
        /// Set from the constructor's viewMode argument, defaulting to Standard.
        /// </summary>
        public readonly DisplayMode displayMode;
        /// <summary>Results of an activity, and some additional data associated with it. Used by the result screens to display the outcome of the activity.</summary>
        /// <param name="activitySet">The activity that was completed</param>
        /// <param name="passed">Did the user pass the acitivty?</param>
        /// <param name="progressChanges">The progress changes that happened from the activity.</param>
        /// <param name="finalResult">The final result of the activity. Will be null if submitResult is false.</param>
        /// <param name="scoredItems">The scored items from the activity. Will be null if submitResult is false.</param>
        /// <param name="viewMode">How to display the reward results</param>
        public ActivityResultVO(ActivitySetVO activitySet, bool passed, ProgressDelta progressChanges, ActivityResult finalResult, List<ScoredItem> scoredItems, DisplayMode viewMode = DisplayMode.Standard)
        {
            ActivitySet = activitySet;
            Passed = passed;
            ProgressChanges = progressChanges;
            FinalResult = finalResult;
            ScoredItems = scoredItems;
            displayMode = viewMode;
        }
        /// <summary>
        /// Values are explicit numbers. Keep them unchanged when adding modes so anything relying
        /// on the integer stays valid.
        /// </summary>
        public enum DisplayMode {
            Standard = 0,    // Show the regular screen for the activity type if 3 stars / Fail screen if failure
            Locked = 1,      // Show the locked screen
            ShowPoints = 2,  // Show Incomplete screen (that they can't review the lesson with the incomplete system) if standard, otherwise use passed in view mode.
        }
    }
}
