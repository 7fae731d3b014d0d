/*
 * Keeps one learner's progress for a single activity set, and reads and writes a whole course's
 * worth of these records. In memory the records live in a dictionary keyed by activity set id.
 * SaveToDisk writes that dictionary as a compact JSON file named from the student and course ids,
 * and LoadFromDisk rebuilds it. The static Merge folds a server JSON response into the dictionary,
 * adding new records or merging into existing ones. Errors raised inside their parsing and writing
 * are caught and logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using UnityEngine;

namespace TORLAVAN.RCF{
	public class ActivityProgressData {
        /// <summary>
        /// Suffix added to studentId + courseId to form the progress file name; e.g. student "s1"
        /// and course "c2" give "s1c2.dat" under RCFConstants.StudentPath.
        /// </summary>
        private const string FILENAME_EXTENSION = ".dat";
		public readonly string ActivitySetId;

        public bool Passed { get; private set; }

        public bool Marked { get; private set; }

        public bool FeedbackShown { get; private set; }

		private string _answers = string.Empty;
        public string Answers {
            get {
                return _answers;
            }
			// Empty or null values are ignored. A constructor passing "" therefore leaves the
			// initial string.Empty in place, and a later empty value never clears an answer
			// already stored.
			private set {
				if(!string.IsNullOrEmpty(value)) {
					_answers = value;
				}
			}
		}

		private string timeSpent = string.Empty;
		public string TimeSpent {
			get {
				return timeSpent;
			}
			// Same rule as Answers: an empty value leaves the previous time text in place.
			private set {
				if(!string.IsNullOrEmpty(value)) {
					timeSpent = value;
				}
			}
		}
        public int Attempts { get; private set; }

        public int Highscore { get; private set; }

        public int AggregateScore { get; private set; }

        /// <summary>
        /// Fresh record: not passed, not marked, zero counts, and empty answer and time text.
        /// </summary>
        public ActivityProgressData(string activitySetId) : this(activitySetId, false, false, 0, 0, 0, "", false, "") {

		}

		public ActivityProgressData(string activitySetId, bool passed, bool marked, int attempts, int highscore, int aggregateScore)
			: this (activitySetId, passed, marked, attempts, highscore, aggregateScore, "", false, "")
		{
		}

		/// <summary>
		/// Treats the record as passed and maps playCount to Attempts; both scores start at zero.
		/// </summary>
		public ActivityProgressData(string activitySetId, string answers, bool marked, bool feedbackShown, int playCount, string timeSpent)
			: this(activitySetId, true, marked, playCount, 0, 0, answers, feedbackShown, timeSpent)
		{
		}

		public ActivityProgressData(string activitySetId, bool passed, bool marked, int attempts, int highscore, int aggregateScore, string answers, bool feedbackShown, string timeSpent)
		{
			ActivitySetId		= activitySetId;
			Passed			= passed;

			Marked				= marked;
			Attempts			= attempts;
			Highscore			= highscore;
			AggregateScore		= aggregateScore;
			Answers				= answers;
			FeedbackShown		= feedbackShown;
			TimeSpent			= timeSpent;
		}

		/// <summary>
		/// Passed latches. Once true it stays true, so SetComplete(false) after a pass changes
		/// nothing, while SetComplete(true) on an unpassed record sets it.
		/// </summary>
		public void SetComplete(bool passed) {
			if(!Passed) {
				Passed = passed;
			}
		}
		
		public void SetMarked(bool marked) {
			Marked = marked;
		}

        /// <summary>
        /// Keeps the best single score and sums all scores; e.g. Highscore 70 and AggregateScore
        /// 120, then AddScore(50), give 70 and 170.
        /// </summary>
        public void AddScore(int score) {
            Highscore = Mathf.Max(score, Highscore);
            AggregateScore += score;
        }

        public void AddAttempts(int attempts)
        {
            Attempts += attempts;
        }

		/// <summary>
		/// Shorthand for merging server values that carry no answers, feedback flag or time text.
		/// </summary>
		void Merge(bool passed, bool marked, int attempts, int highscore, int aggregateScore)
		{
			Merge(passed, marked, attempts, highscore, aggregateScore, "", false, "");
		}

		/// <summary>
		/// Marked takes the server value, while each count takes the larger side instead of adding,
		/// so merging the same server record twice leaves the counts unchanged; e.g. local Attempts
		/// 3 with server 5 gives 5, and local 6 with server 5 keeps 6. Passed goes through
		/// SetComplete, so it can only move to true.
		/// </summary>
		void Merge(bool passed, bool marked, int attempts, int highscore, int aggregateScore, string answers, bool feedbackShown, string timeSpent)
		{
			SetComplete(passed);

			Marked					= marked;

			Attempts			= Mathf.Max(attempts, Attempts);
			Highscore			= Mathf.Max(highscore, Highscore);
			AggregateScore		= Mathf.Max(aggregateScore, AggregateScore);

			if(!string.IsNullOrEmpty(answers)) {
				Answers = answers;
			}

            // Only a true flag is copied, so a merge never resets FeedbackShown.
            if (feedbackShown)
            {
                FeedbackShown = feedbackShown;
            }
        }

        public static void DeleteStoredUserProgression(string studentId, string courseId)
        {
            string path = Path.Combine(RCFConstants.StudentPath, studentId + courseId + FILENAME_EXTENSION);
            FileSystemProxy.instance.Delete(path);
        }
		
		/// <summary>
		/// Builds the JSON by hand: an object with array "c", one entry per record holding id, p
		/// (passed as 1/0), m (marked as 1/0), a (attempts), h (highscore) and s (aggregate score).
		/// Answers, FeedbackShown and TimeSpent are not in the file, so they are empty after
		/// LoadFromDisk. Uses the same path scheme as LoadFromDisk and DeleteStoredUserProgression.
		/// </summary>
		public static void SaveToDisk(string studentId, string courseId, Dictionary<string, ActivityProgressData> progress)
		{
			StringBuilder sb = new StringBuilder("");
			
			string path = Path.Combine(RCFConstants.StudentPath, studentId + courseId + FILENAME_EXTENSION);
			
			try
			{
				sb.Append("{\n\"c\":[\n");
				
				// Tracks whether a separator is due, so commas go only between entries; an empty
				// dictionary writes an object with an empty "c" array.
				bool first = true;
                foreach (KeyValuePair<string, ActivityProgressData> p in progress)
                {
					if(!first) {
						sb.Append(",\n");
					}
					first = false;
					
					sb.Append("{\"id\":\"");
					sb.Append(p.Value.ActivitySetId);
					
					sb.Append("\",\"p\":");
					sb.Append(p.Value.Passed ? 1 : 0);
					
					sb.Append(",\"m\":");
					sb.Append(p.Value.Marked ? 1: 0);
					
					sb.Append(",\"a\":");
					sb.Append(p.Value.Attempts);
					
					sb.Append(",\"h\":");
					sb.Append(p.Value.Highscore);

                    sb.Append(",\"s\":");
                    sb.Append(p.Value.AggregateScore);
					
					sb.Append("}");
				}
				
				sb.Append("\n]\n}");

                Debug.Log("SAVING: " + sb.ToString());

                FileSystemProxy.instance.WriteAllText(path, sb.ToString());
			} catch(Exception e)
			{
				Debug.LogError("Error writing meta file: " + path + "\n" + sb + "\n" + e);
			}
		}
		
		/// <summary>
		/// Reads the file written by SaveToDisk and returns a new dictionary keyed by id. When the
		/// read yields null or an empty string, the dictionary comes back empty.
		/// </summary>
		public static Dictionary<string, ActivityProgressData> LoadFromDisk(string studentId, string courseId)
		{
			Dictionary<string, ActivityProgressData> progress = new Dictionary<string, ActivityProgressData>();
			
			string path = Path.Combine(RCFConstants.StudentPath, studentId + courseId + FILENAME_EXTENSION);
            string json = "";
			try
			{
				json = TORLAVAN.Model.FileSystemProxy.instance.ReadAllText(path, TORLAVAN.Model.FileSystemProxy.ErrorResponse.Ignore);
				if(!string.IsNullOrEmpty(json))
				{
					JObject o = JObject.Parse(json);
					var c = o.SelectTokens("$.c[*]");
					
					List<JToken> ce = System.Linq.Enumerable.ToList(c);
					
					for(int i = 0 ; i < ce.Count ; ++i)
					{
						var a = ce[i];
						string activitySetId = (a.SelectToken("$.id").ToString());
						
						int p = 0;
						int m = 0;

						// A value that is not an integer leaves the variable at 0, so it reads as
						// false; any value above 0 counts as true.
						int.TryParse(a.SelectToken("$.p").ToString(), out p);
						// Only m is checked for absence; when it is absent the record reads as not
						// marked.
						JToken mToken = a.SelectToken("$.m");
						if(mToken != null) {
							int.TryParse(mToken.ToString(), out m);
						}
                        
                        int attempts = 0;
                        int highscore = 0;
                        int aggregateScore = 0;
						int.TryParse(a.SelectToken("$.a").ToString(), out attempts);
						int.TryParse(a.SelectToken("$.h").ToString(), out highscore);
						int.TryParse(a.SelectToken("$.s").ToString(), out aggregateScore);
						
						// A repeated id makes Add throw; the catch logs it, and the method returns
						// the entries read before that point.
						progress.Add(activitySetId, new ActivityProgressData(activitySetId, p > 0, m > 0, attempts, highscore, aggregateScore));
					}
				}
			} catch(Exception e)
			{
				Debug.LogError("Error loading progress file: " + path + "\n" + e);
			}
			
			return progress;
		}
		
		/// <summary>
		/// Folds a server response into progress. Each element of activityPlays updates the record
		/// with the same id or adds a new one. Unlike LoadFromDisk, a malformed number or boolean
		/// throws from Parse and ends the whole merge in the catch, with the earlier elements
		/// already applied.
		/// </summary>
		public static void Merge(Dictionary<string, ActivityProgressData> progress, JObject data)
		{
			try {
				var c = data.SelectTokens("$.activityPlays[*]");
				
				List<JToken> ce = System.Linq.Enumerable.ToList(c);
				
				for(int i = 0 ; i < ce.Count ; ++i)
				{
					var a = ce[i];

					// Accepts the id under either spelling, trying activitySetid first.
					JToken activitySetIdValue = a.SelectToken("$.activitySetid");
					if(activitySetIdValue == null) {
						activitySetIdValue = a.SelectToken("$.activitySetId");
					}

					string activitySetId = activitySetIdValue.ToString();
					int highScore = 0;
					int aggregateScore = 0;
					int attempts = 0;
					bool complete = false;
					bool marked = false;
					
					JToken highScoreValue = a.SelectToken("$.highScore");
					if(highScoreValue != null) {
						highScore = int.Parse(highScoreValue.ToString());
					}
					JToken totalScoreValue = a.SelectToken("$.totalScore");
					if(totalScoreValue != null) {
						aggregateScore = int.Parse(totalScoreValue.ToString());
					}
					JToken playCountValue = a.SelectToken("$.playCount");
					if(playCountValue != null) {
						attempts = int.Parse(playCountValue.ToString());
					}
					JToken markedValue = a.SelectToken("$.marked");
					if(markedValue != null) {
						marked = bool.Parse(markedValue.ToString());
					}
					JToken completeValue = a.SelectToken("$.complete");
					if(completeValue != null) {
						complete = bool.Parse(completeValue.ToString());
					} else {
						// With no complete field but a marked field present, an activity counts as
						// complete once it has been played; e.g. playCount 2 gives true and
						// playCount 0 gives false. With neither field present, complete stays
						// false.
						if(markedValue != null) {
							complete = attempts > 0;
						}
					}

					if(!progress.ContainsKey(activitySetId)) {
						progress.Add(activitySetId, new ActivityProgressData(activitySetId, complete, marked, attempts, highScore, aggregateScore));
					} else {
						progress[activitySetId].Merge(complete, marked, attempts, highScore, aggregateScore);
					}
				}
			} catch(Exception e)
			{
				Debug.LogError("Error merging server response: " + data + "\n" + e);
			}
		}
	}
}
