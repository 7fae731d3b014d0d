/*
 * Holds the data for one activity: IDs, paths, points and its content lists and strings, plus an
 * rcfContent list filled afterwards through AddContent. The constructor substitutes empty lists
 * for a null core, extension, challenge or challenge2, so those four are never null. Other
 * reference arguments are stored as given.
 */
using System.Collections.Generic;
using TORLAVAN.RCF;
using TORLAVAN.Model.Services;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class ActivityVO
    {
        #region Public Variables

        public readonly string localRootPath;
        public readonly GradableType gradableType;
        public readonly int pointsAvailable;
        public readonly int teacherPointsAvailable;
        public readonly bool IsHardLocked;
        public readonly bool IsHidden;

        public readonly string activityID;
        public readonly string RemoteThumbnailPath;
        public readonly string LocalThumbnailPath;
        public readonly string minWidth;
        public readonly string rcfVersion;
        public readonly IList<string> core;
        public readonly IList<string> extension;
        public readonly IList<string> challenge;
        public readonly IList<string> challenge2;
        public readonly string html;
        public readonly string json;
        public readonly string cssPaths;

        /// <summary>
        /// The field is readonly but the list is mutable. Within this class, only AddContent adds
        /// to it.
        /// </summary>
        public readonly List<RCFContent> rcfContent = new List<RCFContent>();

        #endregion

        #region Constructor

        public ActivityVO(string id, GradableType gradableType,
            string remoteThumbnailPath, string localThumbnailPath, string localRootPath, string minWidth,
            int pointsAvailable, int teacherPointsAvailable,
            string rcfVersion,
            IList<string> core, IList<string> extension, IList<string> challenge, IList<string> challenge2, string html,
            string json, string cssPaths)
        {
            activityID = id;
            this.gradableType = gradableType;
            this.localRootPath = localRootPath;
            this.minWidth = minWidth;
            RemoteThumbnailPath = remoteThumbnailPath;
            LocalThumbnailPath = localThumbnailPath;
            this.pointsAvailable = pointsAvailable;
            this.teacherPointsAvailable = teacherPointsAvailable;
            this.rcfVersion = rcfVersion;
            this.core = core ?? new List<string>();
            this.extension = extension ?? new List<string>();
            this.challenge = challenge ?? new List<string>();
            this.challenge2 = challenge2 ?? new List<string>();
            this.html = html;
            this.json = json;
            this.cssPaths = cssPaths;
        }

        public enum GradableType
        {
            NonGradable = 0,
            ClosedGradable = 2,
            OpenGradable = 3,
            ItemBased = 4,
            Story = 5,
            AnswerKey = 6,
            Game = 7
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// An item is skipped when an existing entry has the same Path and RemoteRootPath, or when
        /// its IsRelevant is false. Because rcfContent grows during the loop, repeats within one
        /// call are also dropped. For example, [A, A2, B] where A2 matches A adds A and B once
        /// each, in first-seen order.
        /// </summary>
        public void AddContent(IList<RCFContent> dependencyLinks)
        {
            for (int i = 0; i < dependencyLinks.Count; ++i)
            {
                bool hasDependency = false;
                for (int e = 0; e < rcfContent.Count; ++e)
                {
                    // The match is accumulated without breaking out of the loop, so every existing
                    // entry is checked for each incoming link.
                    hasDependency |= rcfContent[e].Path == dependencyLinks[i].Path && rcfContent[e].RemoteRootPath == dependencyLinks[i].RemoteRootPath;
                }

                if (!hasDependency)
                {
                    if (dependencyLinks[i].IsRelevant)
                    {
                        rcfContent.Add(dependencyLinks[i]);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Activity (" + activityID + ")";
        }

        #endregion
    }
}
