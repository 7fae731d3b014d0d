/*
 * Student user holding a character guide, avatar, class link, per-activity score tables and a
 * saved world position made of a unit id and a Vector3. AddActivityPlay adds one play: it keeps
 * the best score, sums the total, optionally counts the play and marks completion. SetActivityPlay
 * instead overwrites the stored values. The position round-trips through SerialisedPosition and
 * DeSerialisePosition as a "Uid=...!Wpos=(x, y, z)" string. The parameterless constructor builds a
 * test student for teachers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace TORLAVAN.Model.Data.Users
{
    /// <summary>
    /// Student VO encapsulating information pertaining to students
    /// </summary>
    public class StudentVO : AbstractUserVO
    {
        public CharacterGuide guide;

        public string avatar;

        public string classId { get; private set; }

        public string unitID;
        public Vector3? worldPosition;

        /// <summary>
        /// Valid only when a position and unit id are both set and CourseProxy still knows that
        /// unit.
        /// </summary>
        public bool IsPosValid
        {
            get
            {
                return worldPosition != null && !string.IsNullOrEmpty(unitID) && CourseProxy.instance.GetUnitForID(unitID) != null;
            }
        }

        public bool IsTestStudent { get; private set; }

        public Dictionary<string, int> scores { get; private set; }
        public Dictionary<string, int> totalScores { get; private set; }
        public Dictionary<string, int> playCounts { get; private set; }

        public List<string> completed { get; private set; }


        /// <summary>
        /// The test student shows the teacher icon.
        /// </summary>
        protected override string AvatarIconName
        {
            get
            {
                return IsTestStudent ? "teacherDefaultAvatarIcon" : "studentDefaultAvatarIcon";
            }
        }

        /// <summary>
        /// To be used only for Teachers to view Ace Content
        /// </summary>
        public StudentVO()
        {
            scores = new Dictionary<string, int>();
            totalScores = new Dictionary<string, int>();
            playCounts = new Dictionary<string, int>();
            completed = new List<string>();
            // The fixed id "dummy" means the avatar cache is looked up under "dummy". userName
            // stays null here.
            id = "dummy";
            firstName = "Teacher";
            lastName = "Student";
            classId = "dummy";
            fullName = firstName + " " + lastName;
            guide = CharacterGuide.Jet;
            IsTestStudent = true;
        }

        /// <summary>
        /// Ctor with JObject as parameter
        /// </summary>
        /// <param name="userData"></param>
        public StudentVO(JToken userData)
        {
            this.guide = CharacterGuide.Jet;
            this.avatar = null;

            scores = new Dictionary<string, int>();
            totalScores = new Dictionary<string, int>();
            playCounts = new Dictionary<string, int>();
            completed = new List<string>();
            classId = "dummy";

            id = userData.SelectToken("$.userId").ToString();
            firstName = userData.SelectToken("$.firstName").ToString();
            lastName = userData.SelectToken("$.lastName").ToString();
            fullName = firstName + " " + lastName;
            userName = userData.SelectToken("$.username").ToString();
        }

        public void LinkToClass(string classId)
        {
            this.classId = classId;
        }

        public override void Reset()
        {
            // Clears the avatar to "" rather than null and sets the guide to None. Identity,
            // classId and position are kept.
            avatar = "";
            guide = CharacterGuide.None;

            scores = new Dictionary<string, int>();
            totalScores = new Dictionary<string, int>();
            playCounts = new Dictionary<string, int>();
            completed = new List<string>();
        }

        public void AddActivityPlay(string activityID, int score, bool complete, bool playCount)
        {
            // Add Score
            if (scores.ContainsKey(activityID))
            {
                // Keeps the best score while the total sums every play, e.g. plays of 40, 70 and
                // 50 give a score of 70 and a total of 160.
                scores[activityID] = Mathf.Max(score, scores[activityID]);
            }
            else
            {
                scores.Add(activityID, score);
            }

            // Add Total Score
            if (totalScores.ContainsKey(activityID))
            {
                totalScores[activityID] += score;
            }
            else
            {
                totalScores.Add(activityID, score);
            }

            // Add PlayCount
            if (playCount)
            {
                if (playCounts.ContainsKey(activityID))
                {
                    playCounts[activityID] += 1;
                }
                else
                {
                    playCounts.Add(activityID, 1);
                }
            }

            // Add Completed
            if (!completed.Contains(activityID) & complete == true)
            {
                completed.Add(activityID);
            }
        }

        /// <summary>
        /// Overwrites score, total and play count with stored values, but completion, as in
        /// AddActivityPlay, can only be added.
        /// </summary>
        public void SetActivityPlay(string activityID, int score, int totalScore, int playCount, bool complete)
        {
            // Set Score
            if (scores.ContainsKey(activityID))
            {
                scores[activityID] = score;
            }
            else
            {
                scores.Add(activityID, score);
            }

            // Set Total Score
            if (totalScores.ContainsKey(activityID))
            {
                totalScores[activityID] = totalScore;
            }
            else
            {
                totalScores.Add(activityID, totalScore);
            }

            // Set Play Count
            if (playCounts.ContainsKey(activityID))
            {
                playCounts[activityID] = playCount;
            }
            else
            {
                playCounts.Add(activityID, playCount);
            }

            // Set Completed
            if (!completed.Contains(activityID) & complete == true)
            {
                completed.Add(activityID);
            }
        }
        
        public string SerialisedPosition()
        {
            if (IsPosValid)
            {
                // For example, unit "u1" at (1, 2.5, 3) gives "Uid=u1!Wpos=(1.000, 2.500, 3.000)".
                // An invalid position gives "".
                return "Uid=" + unitID + "!Wpos=" + worldPosition.Value.ToString("F3");
            }
            else
            {
                return "";
            }
        }

        public void DeSerialisePosition(string pos)
        {
            // A string without both markers clears the position and unit. A null argument throws.
            if (!pos.Contains("Uid=") || !pos.Contains("!Wpos="))
            {
                worldPosition = null;
                unitID = null;
                return;
            }

            // Splitting on '!' and '=' requires that the unit id contain neither character.
            var p = pos.Split('!');

            unitID = p[0].Split('=')[1];

            // Removes the parentheses and splits on commas. float.Parse with the invariant culture
            // accepts the surrounding spaces and a '.' decimal point.
            var wp = p[1].Split('=')[1].Replace("(", "").Replace(")", "").Split(',');

            worldPosition = new Vector3(float.Parse(wp[0], CultureInfo.InvariantCulture), float.Parse(wp[1], CultureInfo.InvariantCulture), float.Parse(wp[2], CultureInfo.InvariantCulture));
        }
    }
}
