/*
 * Holds a set of activities shown together, with scoring, timer and lives settings resolved once
 * at construction. A negative numeric argument means "use the RCFDefaultConfiguration value".
 * Which settings apply depends on the mode, which may itself be inferred from the first activity.
 * As an IContentGroup it reports its first activity's gradable type, a fixed scene name, an empty
 * group ID and no asset bundles.
 */
using System.Collections.Generic;
using TORLAVAN.RCF;
using TORLAVAN.Model.Services;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class ActivitySetVO : IContentGroup
    {
        #region Public Variables

        public readonly string ActivitySetID;
        public readonly string Title;
        public readonly string RemoteRootPath;
        public readonly ActivityMode Mode;
        public readonly List<ActivityVO> Activities;
        public readonly List<string> PrintPageReferences;
        public readonly List<string> SourceTypes;
        public readonly bool IsHardLocked;
        public readonly bool IsHidden;
        public readonly float Timer;
        public readonly float PassPercentage;
        public readonly int Lives;
        /// <summary>
        /// The three thresholds are assigned only in ItemBasedChallenge mode. In any other mode
        /// they keep 0.
        /// </summary>
        public readonly int BronzeThreshold;
        public readonly int SilverThreshold;
        public readonly int GoldThreshold;

        public enum ActivityMode
        {
            Null = 0,
            ItemBasedPractice = 1,
            ItemBasedChallenge = 2,
            ItemBasedTest = 3,
            StoryReading = 4,
            StoryComprehension = 5,
            Flashcard = 6,
            NoActivityControls = 7
        }
        #endregion

        #region Constructor

        /// <summary>
        /// activities must hold at least one item. Activities[0] is read here and by gradableType,
        /// so an empty list throws ArgumentOutOfRangeException and a null list throws
        /// NullReferenceException.
        /// </summary>
        public ActivitySetVO(string activitySetID, string title, string remoteRootPath, ActivityMode activityMode, List<ActivityVO> activities, List<string> printPageReference, List<string> sourceTypes, float timer, float passPercentage, int lives, int bronzeThreshold, int silverThreshold, int goldThreshold)
        {
            this.ActivitySetID = activitySetID;
            this.Title = title;
            this.RemoteRootPath = remoteRootPath;
            this.Mode = activityMode;
            this.Activities = activities;
            this.PrintPageReferences = printPageReference;
            this.SourceTypes = sourceTypes;

            // A Null mode whose first activity is ItemBased becomes ItemBasedChallenge, so the
            // threshold, timer and lives rules below treat it as a challenge.
            if (Activities[0].gradableType == ActivityVO.GradableType.ItemBased && activityMode == ActivityMode.Null)
            {
                this.Mode = ActivityMode.ItemBasedChallenge;
            }

            if (this.Mode == ActivityMode.ItemBasedChallenge)
            {
                this.BronzeThreshold = bronzeThreshold < 0 ? RCFDefaultConfiguration.BronzeThreshold : bronzeThreshold;
                this.SilverThreshold = silverThreshold < 0 ? RCFDefaultConfiguration.SilverThreshold : silverThreshold;
                this.GoldThreshold = goldThreshold < 0 ? RCFDefaultConfiguration.GoldThreshold : goldThreshold;
                // One is added after defaulting. For example, timer 30 becomes 31, and timer -1
                // becomes ActivityTimer + 1.
                this.Timer = ((timer < 0) ? RCFDefaultConfiguration.ActivityTimer : timer) + 1f;
            }
            else
            {
                this.Timer = RCFDefaultConfiguration.ActivityNoTimer;
            }

            // Applied in every mode, unlike the timer and thresholds.
            this.PassPercentage = (passPercentage < 0) ? RCFDefaultConfiguration.ActivityPassPercentage : passPercentage;

            // Only practice and challenge modes take a lives count. Every other mode gets
            // ActivityNoLifeCount whatever the argument.
            if (Mode == ActivityMode.ItemBasedChallenge || Mode == ActivityMode.ItemBasedPractice)
            {
                this.Lives = (lives < 0) ? RCFDefaultConfiguration.ActivityLifeCount : lives;
            }
            else
            {
                this.Lives = RCFDefaultConfiguration.ActivityNoLifeCount;
            }
        }
        #endregion

        #region Public Functions

        public override string ToString()
        {
            return string.Format("ActivitySet {0} ({1})", Title, ActivitySetID);
        }

        #endregion

        #region IContentGroup implementation

        public ActivityVO.GradableType gradableType
        {
            get { return Activities[0].gradableType; }
        }

        /// <summary>
        /// Adds nothing, so assets is left unchanged.
        /// </summary>
        public void GetAssetBundles(AssetBundleList assets, bool isDownload)
        {
        }

        public string groupID
        {
            get { return ""; }
        }

        public string scene
        {
            get { return "SceneActivityRCFSet"; }
        }

        public string GetAssetBundleForTag(string tag)
        {
            return null;
        }

        #endregion
    }
}
