/*
 * Bundles one course's content tree: levels, libraries and lookup dictionaries for units, lessons,
 * activities, activity sets and books, plus a ContentManifest built from the manifest JSON. The
 * collections are stored as given, apart from the Units and Lessons lists derived from them. Type
 * starts as StudentsApp and changes only through SetSubscription.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.RCF;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class CourseVO
    {
        #region Public Variables

        public readonly string ProjectType;
        public readonly string Series;
        public readonly IList<LevelVO> Levels;
        public readonly IList<RCFLibrary> Libraries;
        public readonly IList<UnitVO> Units;
        public readonly IList<LessonVO> Lessons;
        public readonly IDictionary<string, UnitVO> LookupUnits;
        public readonly IDictionary<string, LessonVO> LookupLessons;
        public readonly IDictionary<string, ActivityVO> LookupActivities;
        public readonly IDictionary<string, ActivitySetVO> LookupActivitySets;
        public readonly IDictionary<string, BookSpreadVO> LookupBooks;
        public ContentManifest Manifest;

        public readonly string MessageLocked = "unimplemented";
        public readonly string MessageUnlocked = "unimplemented";
        
        public SubscriptionVO.SubscriptionType Type { get; private set; }
        public SubscriptionVO Subscription { get; private set; }

        #endregion

        #region Constructor

        public CourseVO(string projectType,
            string series,
            IList<RCFLibrary> libraries,
            IList<LevelVO> levels,
            IDictionary<string, UnitVO> lookupUnits,
            IDictionary<string, LessonVO> lookupLessons,
            IDictionary<string, ActivityVO> lookupActivities,
            IDictionary<string, ActivitySetVO> lookupActivitySets,
            IDictionary<string, BookSpreadVO> lookupBooks,
            JObject manifest)
        {
            ProjectType = projectType;
            Series = series;
            Libraries = libraries;
            Levels = levels;
            // Units and Lessons are copied from the dictionary values once, here. Later changes to
            // lookupUnits or lookupLessons do not reach these lists, and their order follows
            // dictionary enumeration.
            Units = lookupUnits.Values.ToList();
            Lessons = lookupLessons.Values.ToList();
            LookupUnits = lookupUnits;
            LookupLessons = lookupLessons;
            LookupActivities = lookupActivities;
            LookupActivitySets = lookupActivitySets;
            LookupBooks = lookupBooks;
            Manifest = new ContentManifest(manifest);
            Type = SubscriptionVO.SubscriptionType.StudentsApp;
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Linear search for an exact version string, where the first match wins. When nothing
        /// matches, it logs an error and returns null.
        /// </summary>
        public RCFLibrary GetLibrary(string version)
        {
            for (int i = 0; i < Libraries.Count; i++)
                if (Libraries[i].version == version)
                    return Libraries[i];
            UnityEngine.Debug.LogError("Library: " + version + " not found in manifest!");
            return null;
        }

        /// <summary>
        /// A null subscription throws NullReferenceException on subscription.Type, after
        /// Subscription has already been set to null.
        /// </summary>
        public void SetSubscription(SubscriptionVO subscription)
        {
            Subscription = subscription;
            Type = subscription.Type;
        }
        #endregion
    }
}
