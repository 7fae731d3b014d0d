using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data;
using TMPro;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View.Components;

namespace TORLAVAN.RCF
{
    /// <summary>
    /// Data transfer object for the session.
    /// </summary>
    public class RCFData : IDisposable
    {
        private List<ScoredItem> scoredItems = new List<ScoredItem>();

        public readonly TORLAVAN.Model.Data.Content.ActivitySetVO ActivitySet;
        public readonly TORLAVAN.Model.Data.Content.ActivityVO Activity;
        public readonly int StartLives;
        public readonly bool IsItemBased;

        public readonly RCFLoader Loader;
        public bool IsLastItem;                                                // Refers to the last Item
        public int StartedItemCount;                                        // How many items have been played through (starts at 1 on the first item)
        public int TotalItemCount;
        public int CurrentItemCount { get { return StartedItemCount; } } //(ItemBasedScore)
        public List<ScoredItem> ScoredItems { get { return scoredItems; } }

        /// <summary>
        /// Flags the session as being complete (or not). This is used to provide freedom of navigation post-session.
        /// </summary>
        public bool IsComplete { get; protected set; }
        public bool GameOver;

        /// <summary>
        /// The current number of lives.
        /// </summary>
        public int Lives { get; protected set; }

        /// <summary>
        /// The time that the user has started the game.
        /// </summary>
        public float StartTime { get; protected set; }

        /// <summary>
        /// Time limit in seconds.
        /// </summary>
        public float TimeLimit { get; protected set; }

        //The time that the game was paused.
        private float pauseTime;

        /// <summary>
        /// Has the timer started.
        /// </summary>
        public bool HasTimerStarted { get; protected set; }

        /// <summary>
        /// The current Hud of the running Mode
        /// </summary>
        public ActivityHUDStudent CurrentHud { get; private set; }

        public bool Paused { get; private set; }

        /// <summary>
        /// The dictionary that tracks the number of points awared for each item in a game (if there are multiple parts to it)
        /// </summary>
        public readonly Dictionary<string, int> PointsPerItem = new Dictionary<string, int>();

        /// <summary>
        /// Constructor to set the activity set data.
        /// </summary>
        /// <param name="activitySet">Activity set.</param>
        public RCFData(ActivitySetVO activitySet, RCFLoader loader)
        {
            this.Loader = loader;
            this.ActivitySet = activitySet;
            // Only the first activity in the set is used. An empty Activities list throws here.
            this.Activity = activitySet.Activities[0];
            this.StartLives = activitySet.Lives;
            this.Lives = activitySet.Lives;
            this.TimeLimit = activitySet.Timer;
            // The total item count is the number of entries in the activity's core.
            this.TotalItemCount = this.Activity.core.Count;
            this.IsItemBased = this.Activity.gradableType == ActivityVO.GradableType.ItemBased;
            // Activities that are not item-based have no item sequence, so they start already
            // flagged as on their last item.
            this.IsLastItem = !IsItemBased;
        }

        /// <summary>
        /// Completes the session.
        /// </summary>
        public void Complete()
        {
            IsComplete = true;
        }

        public void Pause()
        {
            Paused = true;
            // Uses real time, which Time.timeScale does not affect, so Unpause can shift StartTime
            // by exactly the paused span.
            pauseTime = Time.realtimeSinceStartup;
        }

        public void Unpause()
        {
            Paused = false;
            // Moving StartTime forward by the paused span leaves paused time out of the elapsed
            // time. For example, start at 10s, pause at 30s and resume at 45s: StartTime becomes
            // 25, so elapsed at 45s is 20s.
            StartTime += Time.realtimeSinceStartup - pauseTime;
        }

        public void SetHUD(ActivityHUDStudent hudStudent)
        {
            CurrentHud = hudStudent;
        }

        public void StartTimer(bool track)
        {
            HasStarted = true;
            // With track false the session still counts as started, but timeRemaining keeps
            // returning the full TimeLimit.
            HasTimerStarted = track;
            StartTime = Time.realtimeSinceStartup;
            // Seeds pauseTime at the start, so it never holds a time from before this timer
            // started.
            pauseTime = StartTime;
        }

        public void Dispose()
        {
        }

        public void SetOutOfTime()
        {
            OutOfTime = true;
        }

        public void SetPointsAvailable(int currentPointsAvailable)
        {
            CurrentPointsAvailable = currentPointsAvailable;
        }

        public void AddPointsAvailable(int points)
        {
            CurrentPointsAvailable += points;
        }

        /// <summary>
        /// Only challenge mode has a score, as HasScore below shows. Test and practice modes have
        /// progress instead.
        /// </summary>
        public bool IsChallenge { get { return ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedChallenge; } }
        public bool IsTest { get { return ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest; } }
        public bool HasScore { get { return IsChallenge; } }
        public bool HasStarted { get; private set; }
        public bool OutOfTime { get; private set; }

        public int CurrentScore { get; private set; }
        public int CurrentPointsAvailable { get; private set; } // Sum of all items' points.

        public bool HasProgress { get { return ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedTest || ActivitySet.Mode == ActivitySetVO.ActivityMode.ItemBasedPractice; } }

        public void LoseLive()
        {
            // Lives is not clamped and can go below zero. Callers decide what zero means.
            Lives--;
        }

        public void IncrementScore()
        {
            CurrentScore++;
        }

        /// <summary>
        /// Unlike timeRemaining, this keeps counting while Paused.
        /// </summary>
        public float RealTimeElapsed { get { return Time.realtimeSinceStartup - StartTime; } }

        public float timeRemaining
        {
            get
            {
                // A TimeLimit of zero or less means the session is untimed, and 0 is returned.
                if (TimeLimit > 0)
                {
                    if (!HasTimerStarted)
                    {
                        return TimeLimit;
                    }

                    // While paused, the countdown is measured up to pauseTime, so it freezes until
                    // Unpause.
                    float endTime = Paused ? pauseTime : Time.realtimeSinceStartup;
                    // For example, a limit of 60 with 75s elapsed gives 0. The result never goes
                    // below 0 or above the limit.
                    return Mathf.Clamp(TimeLimit - (endTime - StartTime), 0, TimeLimit);
                }

                return 0;
            }
        }

        public bool IsGameType { get { return (Activity.gradableType == ActivityVO.GradableType.Game) || (ActivitySet.Mode == ActivitySetVO.ActivityMode.NoActivityControls); } }
    }
}
