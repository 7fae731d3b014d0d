/*
 * Describes how one play changed an activity's standing compared with before: passed state, medal,
 * highscore direction and make points. The constructor derives the passed and highscore states
 * from the before and after values. The medal state is passed in, and GetDelta can produce it from
 * two medals.
 */
namespace TORLAVAN.RCF {
	public struct ProgressDelta {
		public readonly int PreviousHighscore;
		public readonly Medal PreviousMedal;
		public readonly Medal CurrentMedal;
		public readonly PassedState PassedDelta;
		public readonly MedalState MedalDelta;
		public readonly HighScoreState HighscoreDelta;
		public readonly int PreviousMakePoints;
		public readonly int AwardedMakePoints;
		public readonly int[] SplitMakePoints;

		public int NewMakePointsTotal { get { return PreviousMakePoints + AwardedMakePoints; }}

		public ProgressDelta(bool previousPassed, bool currentPassed, Medal previousMedal, Medal currentMedal, MedalState medalDelta, int previousHighscore, int currentHighscore, 
		                    int previousMakePoints, int awardedMakePoints, int[] splitMakePoints = null) {
			PreviousHighscore = previousHighscore;
			PreviousMedal = previousMedal;
			CurrentMedal = currentMedal;

			// The final else covers the not-passed-then-passed case.
			if(previousPassed && currentPassed) {
				PassedDelta = PassedState.ReplayPassed;
			} else if(previousPassed && !currentPassed) {
				PassedDelta = PassedState.ReplayFailed;
			} else if(!previousPassed && !currentPassed) {
				PassedDelta = PassedState.Failed;
			} else {
				PassedDelta = PassedState.Passed;
			}

			MedalDelta = medalDelta;
			PreviousMakePoints = previousMakePoints;
			AwardedMakePoints = awardedMakePoints;
			// A tie counts as Higher: previous 80 and current 80 give Higher, and only a case such
			// as 81 then 80 gives Lower.
			HighscoreDelta = previousHighscore > currentHighscore ? HighScoreState.Lower : HighScoreState.Higher;

            SplitMakePoints = splitMakePoints;
		}

		/// <summary>
		/// Returns None when the medal is unchanged or the new medal is none of the five listed.
		/// Otherwise it returns the Gained state for the new medal, even a lower one; e.g. Gold to
		/// Silver gives GainedSilver.
		/// </summary>
		public static MedalState GetDelta(Medal previousMedal, Medal currentMedal) {
			MedalState medalDelta = MedalState.None;

			if(currentMedal != previousMedal) {
				switch(currentMedal) {
				case Medal.Green:
					medalDelta = MedalState.GainedGreen;
					break;
				case Medal.Blue:
					medalDelta = MedalState.GainedBlue;
					break;
				case Medal.Bronze:
					medalDelta = MedalState.GainedBronze;
					break;
				case Medal.Silver:
					medalDelta = MedalState.GainedSilver;
					break;
				case Medal.Gold:
					medalDelta = MedalState.GainedGold;
					break;
				}
			}

			return medalDelta;
		}
	}
}
