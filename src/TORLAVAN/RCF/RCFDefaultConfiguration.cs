/*
 * Holds fixed default values for activities, such as life count, score thresholds, timers and pass
 * ratio, plus a pass check built on the ratio.
 */
namespace TORLAVAN.RCF
{
    public static class RCFDefaultConfiguration
    {
        public static int ActivityLifeCount
        {
            get { return 3; }
        }
        public static int ActivityNoLifeCount
        {
            get { return -1; }
        }
        public static int BronzeThreshold
        {
            get { return 10; }
        }
        public static int SilverThreshold
        {
            get { return 20; }
        }
        public static int GoldThreshold
        {
            get { return 30; }
        }
        public static float ActivityTimer
        {
            get { return 60; }
        }
        public static float ActivityNoTimer
        {
            get { return -2; }
        }
        public static float ActivityPassPercentage
        {
            get { return .65f; }
        }
        public static float WaitTimeForNonGradable
        {
            get { return 5; }
        }
        public static float WaitTimeForShowAnswers
        {
            get { return 2; }
        }
        /// <summary>
        /// Uses float division against 0.65: 13 of 20 gives 0.65 and passes, 12 of 20 gives 0.6 and
        /// fails. With total 0, any positive score passes and a score of 0 fails.
        /// </summary>
        public static bool Passed(int score, int total)
        {
            return ((float) score/total) >= ActivityPassPercentage;
        }

    }
}
