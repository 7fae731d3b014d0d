/*
 * Describes a lesson: its ID, title, label, activity sets and print page references. As an
 * IContentGroup it builds a group ID from its unit and lesson ID and has no scene or asset
 * bundles. Helpers look up a page reference by source type and collect its page spreads.
 */
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model.Services;

namespace TORLAVAN.Model.Data.Content
{
    public class LessonVO : IContentGroup
    {
        public readonly string lessonID;
        public readonly string title;
        public readonly string label;
        public readonly bool IsHardLocked;

        public readonly List<ActivitySetVO> activitySets;
        public readonly List<PrintPageReference> printPageReferences;

        /// <summary>
        /// Leaves every field null, so GetPageReference and GetAllUniquePageSpreads throw
        /// NullReferenceException on such an instance.
        /// </summary>
        public LessonVO()
        {
        }

        #region Constructor

        public LessonVO(string id, string title, string label, List<ActivitySetVO> activitySets,
            List<PrintPageReference> printPageReferences)
        {
            lessonID = id;
            this.title = title;
            this.label = label;
            this.activitySets = activitySets;
            this.printPageReferences = printPageReferences;
        }

        #endregion

        #region Public Functions

        public override string ToString()
        {
            return title;
        }

        #endregion

        #region IContentGroup implementation

        public string groupID
        {
            // Recomputed on every read through CourseProxy.instance. For example, a unit "U2" with
            // lessonID "L1" gives "Lesson:U2:L1".
            get { return string.Format("Lesson:{0}:{1}", CourseProxy.instance.FindUnitForLesson(this), lessonID); }
        }

        public string scene
        {
            get { return null; }
        }

        public string GetAssetBundleForTag(string tag)
        {
            return null;
        }

        public void GetAssetBundles(AssetBundleList assets, bool isDownload)
        {
        }

        /// <summary>
        /// Returns the first reference whose book has a matching SourceType, or null when none
        /// matches.
        /// </summary>
        public PrintPageReference GetPageReference(string sourceType)
        {
            return printPageReferences.FirstOrDefault(x => x.Book.SourceType == sourceType);
        }

        /// <summary>
        /// Spreads come out in first-seen order across all references. A spread is skipped if its
        /// RemotePath is null or if Contains finds it already in the result.
        /// </summary>
        public List<PageSpreadVO> GetAllUniquePageSpreads()
        {
            List<PageSpreadVO> result = new List<PageSpreadVO>();
            foreach (var reference in printPageReferences)
                foreach (var spread in reference.Spreads)
                    if (!result.Contains(spread) && spread.RemotePath != null)
                        result.Add(spread);
            return result;
        }

        #endregion
    }
}
