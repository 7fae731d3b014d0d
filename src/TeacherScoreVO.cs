/*
 * Builds a teacher-score summary for one activity from an activity-plays JSON payload, collecting
 * the answers and summing maximum and teacher scores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class TeacherScoreVO
{
    public JObject Answers { get; private set; }
    public int TeacherScore { get; private set; }
    public int MaxScore { get; private set; }

    private TeacherScoreVO()
    {
        // Prevent use of default constructor
    }

    public TeacherScoreVO(JObject data, string activityID, string activitySetId)
    {
        IEnumerable<JToken> activityPlaysList = data.SelectTokens("activityPlays[*]");
        foreach (var activityPlaysInfo in activityPlaysList)
        {
            string activityPlaysInfoActivitySetId = activityPlaysInfo.SelectToken("activitySetId").ToString();
            // Matching is by substring, so a stored set id that merely contains the given one also
            // matches. With several matches, Answers holds only the last one, while MaxScore and
            // TeacherScore sum across all of them. With none, Answers stays null.
            if (activityPlaysInfoActivitySetId.Contains(activitySetId))
            {
                Answers = new JObject();
                JArray activityPlaysAnswers = new JArray();

                IEnumerable<JToken> answers = activityPlaysInfo.SelectTokens("answers[*]");
                // When the answers array is empty, answers are taken instead from every nested
                // answers array inside the hybridAnswers text, parsed as JSON.
                if (answers != null && !answers.Any() && activityPlaysInfo.SelectToken("hybridAnswers") != null)
                {
                    answers = JObject.Parse(activityPlaysInfo.SelectToken("hybridAnswers").ToString()).SelectTokens("$..answers[*]");
                }

                foreach (var answer in answers)
                {                    
                    activityPlaysAnswers.Add(answer);
                    // Example: max_score 5 and 3, with a teacher score of "4" on the first answer
                    // only, gives MaxScore 8 and TeacherScore 4.
                    MaxScore += answer["max_score"].ToObject<int>();
                    string teacherScore = answer.SelectToken("value.teacher.score")?.ToString();
                    if (!string.IsNullOrEmpty(teacherScore))
                    {
                        TeacherScore += int.Parse(teacherScore);
                    }
                }

                Answers.Add("answers", activityPlaysAnswers);
                JToken score = activityPlaysInfo.SelectToken("score");
                Answers.Add("score", score);
                JToken teacherScoreToken = activityPlaysInfo.SelectToken("teacherScore");
                Answers.Add("teacherScore", teacherScoreToken);
                Answers.Add("id", activityID);
            }
        }
    }
}
