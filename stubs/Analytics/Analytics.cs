// A plain stand-in for the analytics service: it sends nothing and keeps each hit it is given, in order, in its AnalyticsCache.
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// The analytics client used by AnalyticsTrackerProxy. Every call is one hit: its kind and its
    /// non-null fields by name.
    /// </summary>
    public class Analytics
    {
        public enum UserType
        {
            Student,
            Teacher,
            Unknown
        }

        /// <summary>
        /// One hit: its kind ("session", "screenview", "event", "timing", "error", "activity",
        /// "course", "unit", "lesson", "activityset") and its fields.
        /// </summary>
        public class Hit
        {
            public readonly string kind;
            public readonly Dictionary<string, object> fields = new Dictionary<string, object>();

            public Hit(string kind)
            {
                this.kind = kind;
            }
        }

        private readonly AnalyticsCache cache;
        private UserType userType;

        public Analytics(AnalyticsCache cache, UserType userType, MonoBehaviour host)
        {
            this.cache = cache;
            this.userType = userType;
        }

        public void StartSession(string userId, UserType type)
        {
            userType = type;
            Send("session", "action", "start", "userId", userId);
        }

        public void EndSession()
        {
            Send("session", "action", "end");
        }

        public void ScreenView(string screen, string extra = null, string button = null)
        {
            Send("screenview", "screen", screen, "extra", extra, "button", button);
        }

        public void SendError(LogType type, string condition, string screen, string stackTrace, string index)
        {
            Send("error", "type", type, "condition", condition, "screen", screen, "stackTrace", stackTrace, "index", index);
        }

        public void CompleteActivity(bool passed, int score)
        {
            Send("activity", "passed", passed, "score", score);
        }

        public void SetCourse(string name, string externalId, bool passed)
        {
            Send("course", "name", name, "id", externalId, "passed", passed);
        }

        public void SetUnit(string title, string unitId, string assetId, bool passed)
        {
            Send("unit", "title", title, "id", unitId, "assetId", assetId, "passed", passed);
        }

        public void SetLesson(string title, string lessonId, bool passed)
        {
            Send("lesson", "title", title, "id", lessonId, "passed", passed);
        }

        public void SetActivity(string title, string activitySetId, bool passed, string gradableType)
        {
            Send("activityset", "title", title, "id", activitySetId, "passed", passed, "gradableType", gradableType);
        }

        public void Timing(string category, string variable, string label, float seconds, string gender = null, string guide = null,
            bool firstEdit = false, bool? changedDefaultGender = null)
        {
            Send("timing", "category", category, "variable", variable, "label", label, "seconds", seconds, "gender", gender,
                "guide", guide, "firstEdit", firstEdit, "changedDefaultGender", changedDefaultGender);
        }

        /// <summary>
        /// The numbered arguments are the service's custom fields; 5 and 9 to 11 are never filled.
        /// </summary>
        public void Event(string category, string action, string label, int value = -1, object custom5 = null, int? timerSeconds = null,
            string filter = null, bool valid = false, object custom9 = null, object custom10 = null, object custom11 = null,
            string itemCategory = null, string itemName = null, bool? bought = null, int? price = null, int? craftPoints = null,
            int? craftPointsChange = null, string screen = null, string buttonValue = null, string resolution = null)
        {
            Send("event", "category", category, "action", action, "label", label, "value", value, "custom5", custom5,
                "timerSeconds", timerSeconds, "filter", filter, "valid", valid, "custom9", custom9, "custom10", custom10,
                "custom11", custom11, "itemCategory", itemCategory, "itemName", itemName, "bought", bought, "price", price,
                "craftPoints", craftPoints, "craftPointsChange", craftPointsChange, "screen", screen, "buttonValue", buttonValue,
                "resolution", resolution);
        }

        /// <summary>
        /// Keeps a hit of the given kind with its name/value pairs; null values are left out. The
        /// user type is added to every hit.
        /// </summary>
        private void Send(string kind, params object[] namesAndValues)
        {
            Hit hit = new Hit(kind);
            hit.fields["userType"] = userType;
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                if (namesAndValues[i + 1] != null)
                {
                    hit.fields[(string)namesAndValues[i]] = namesAndValues[i + 1];
                }
            }
            cache.Add(hit);
        }
    }
}
