/*
 * Holds one class: its ID, name, stage and level, dates, students, and at most one subscription
 * per type. It is built either from values or from a JSON token that must contain id and name.
 * Students are added one JSON token at a time and deduplicated by id. Subscriptions are kept in a
 * dictionary keyed by SubscriptionType that never stores None.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Api;
using TORLAVAN.Model.Data.Users;
using System.Collections.Generic;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class ClassVO
    {
        #region Static classes
        public static class GroupType
        {
            public const string Institution = "institution";
            public const string GroupOfSchools = "groupofschools";
            public const string School = "school";
            public const string Class = "class";
            public const string Course = "course";
            public const string Student = "student";
        }
        #endregion

        /// <summary>
        /// A class counts as the dummy class only when its ID is exactly "dummy".
        /// </summary>
        public bool IsDummyClass => ClassId == "dummy";
        public bool IsNavioClass;

        public string ClassId { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// The space appears only when both parts are non-empty. Stage "Primary" with Level "3"
        /// gives "Primary 3", while a null Stage with Level "3" gives "3".
        /// </summary>
        public string FullStage => Stage + ((!string.IsNullOrEmpty(Stage) && !string.IsNullOrEmpty(Level)) ? " " : "") + Level;

        public string Level { get; set; }
        public string Stage { get; set; }

        public string Type { get; set; }
        public int TeacherId { get; private set; }

        public StudentVO[] Students { get; private set; }

        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }

        public ClassVO(string classId, string name, DateTime dateStart, DateTime dateEnd, string type)
        {
            this.ClassId = classId;
            this.Name = name;
            this.DateStart = dateStart;
            this.DateEnd = dateEnd;
            this.Type = type;
            Students = new StudentVO[0];
            IsNavioClass = true;
        }

        public ClassVO(JToken data)
        {
            Students = new StudentVO[0];
            UpdateTokenData(data);
            IsNavioClass = true;
        }

        /// <summary>
        /// SelectToken returns null for a missing key, and ToString on null throws
        /// NullReferenceException, so both id and name are required.
        /// </summary>
        public void UpdateTokenData(JToken data)
        {
            ClassId = data.SelectToken("$.id").ToString();
            Name = data.SelectToken("$.name").ToString();
        }

        /// <summary>
        /// When the user is a student with the same id, the app's current instance is reused, so
        /// the app and the class share one object. LinkToClass runs before the duplicate check, so
        /// it is called even when the student is already listed. Students is replaced by a new
        /// array on each call.
        /// </summary>
        public void AddStudent(JToken userData)
        {
            var studentVO = new StudentVO(userData);

            //prevent vo duplication, use the student vo currently being used in app in that case
            if (UserProxy.instance.IsStudent && StudentProxy.instance.CurrentStudent.id == studentVO.id)
            {
                studentVO = StudentProxy.instance.CurrentStudent;
            }

            //don't add duplicate students
            var studentsList = Students == null ? new List<StudentVO>() : Students.ToList();
            studentVO.LinkToClass(ClassId);
            if (!studentsList.Any(x => x.id == studentVO.id))
                studentsList.Add(studentVO);

            Students = studentsList.ToArray();
        }

        public bool HasSubscriptions => classSubscriptions.Count > 0;

        private Dictionary<SubscriptionVO.SubscriptionType, SubscriptionVO> classSubscriptions = new Dictionary<SubscriptionVO.SubscriptionType, SubscriptionVO>();
        /// <summary>
        /// Clears the map first. Stage, Level, DateStart and DateEnd are overwritten for every
        /// item, so the last item's values win, while the map keeps the first subscription of each
        /// type. An empty sequence clears the map but leaves those four properties as they were. A
        /// null or empty Bundle gives null Stage and Level, and History must be non-null.
        /// </summary>
        public void SetSubscriptions(IEnumerable<SubscriptionVO> subscriptions)
        {
            classSubscriptions.Clear();
            foreach (var vo in subscriptions)
            {
                Stage = vo.Bundle?.FirstOrDefault()?.Stage;
                Level = vo.Bundle?.FirstOrDefault()?.Level;
                DateStart = vo.History.StartData;
                DateEnd = vo.History.EndDate;
                var type = vo.Type;
                if (!classSubscriptions.ContainsKey(type) && type != SubscriptionVO.SubscriptionType.None)
                    classSubscriptions.Add(type, vo);
            }
        }

        /// <summary>
        /// An existing subscription of the same type is kept rather than replaced, and Stage, Level
        /// and the dates are not touched.
        /// </summary>
        public void AddSubscription(SubscriptionVO subscription)
        {
            var type = subscription.Type;
            if (!classSubscriptions.ContainsKey(type) && type != SubscriptionVO.SubscriptionType.None)
                classSubscriptions.Add(type, subscription);
        }

        /// <summary>
        /// Returns null when no subscription of that type was stored.
        /// </summary>
        public SubscriptionVO GetSubscriptionByType(SubscriptionVO.SubscriptionType subscriptionType)
        {
            if (classSubscriptions.ContainsKey(subscriptionType))
                return classSubscriptions[subscriptionType];
            return null;
        }
    }
}
