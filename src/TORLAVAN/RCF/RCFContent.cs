/*
 * Describes one downloadable content package and derives its cache key and extraction subpath from
 * the constructor arguments. MetaHash keys the entries of RCFMetaDataCache, and AssetPath is the
 * folder under the local root that RCFDataRequest extracts into and tracks as pending. Two
 * instances are equal when Path and VersionHash match, and GetHashCode combines the same two
 * values.
 */
using System;
using System.IO;
using TORLAVAN.Core;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public abstract class RCFContent
    {
        #region Properties
        public abstract bool IsRelevant { get; }
        public string VersionHash { get; protected set; }
        public string MetaHash { get; protected set; }
        public string Path { get; protected set; }
        public string RemoteRootPath { get; protected set; }
        public string LocalRootPath { get; protected set; }
        public string AssetPath { get; protected set; }
        public long FileSize { get; protected set; }
        public string Tag { get; protected set; }
        #endregion

        #region Static Methods
        public static PlatformType CurrentPlatform
        {
            get { return PlatformType.Mobile; }
        }
        #endregion

        #region Static Fields
        public static string CodecType
        {
            get { return "mp4"; }
        }
        #endregion

        /// <summary>
        /// Tag must be assigned before AssetPath, since MapAssetPath reads Tag. Example:
        /// localRootPath "a/b" and versionHash "v1" give MetaHash "a_b.v1"; a null localRootPath
        /// gives ".v1".
        /// </summary>
        public RCFContent(long fileSize, string path, string versionHash, string tag, string remoteRootPath, string localRootPath)
        {
            FileSize = fileSize;
            Path = path;
            VersionHash = versionHash;
            Tag = tag;
            RemoteRootPath = remoteRootPath;
            LocalRootPath = localRootPath;
            MetaHash = CleanLocalPath(localRootPath) + "." + versionHash;
            AssetPath = MapAssetPath(path);
           
        }
        #region Protected Helper Methods
        /// <summary>
        /// Takes the directory part of path and, for the sharedAssets and levelStyle tags, appends
        /// shared/ or assets/style/ to it; any other tag keeps the directory unchanged, so the file
        /// name never appears in AssetPath.
        /// </summary>
        protected string MapAssetPath(string path)
        {
          
            path = System.IO.Path.GetDirectoryName(path);
            string materialPath;
            if (string.Equals(Tag, "sharedAssets"))
            {
                materialPath = System.IO.Path.Combine(path, "shared/");
            }
            else if (string.Equals(Tag, "levelStyle"))
            {
                materialPath = System.IO.Path.Combine(path, "assets/style/");
            }
            else
            {
                materialPath = path;
            }
            return materialPath;
        }

        /// <summary>
        /// Replaces each slash and apostrophe with an underscore so the root can sit inside the
        /// meta key.
        /// </summary>
        protected static string CleanLocalPath(string localRootPath)
        {
            if (localRootPath == null)
            {
                return "";
            }
            return localRootPath.Replace('/', '_').Replace('\'', '_');
        }
        public override bool Equals(object obj)
        {
            return obj is RCFContent && this == (RCFContent) obj;
        }

        public override int GetHashCode()
        {
            return VersionHash.GetHashCode() ^ Path.GetHashCode();
        }

        public static bool operator ==(RCFContent x, RCFContent y)
        {
            return x.VersionHash == y.VersionHash && x.Path == y.Path;
        }

        public static bool operator !=(RCFContent x, RCFContent y)
        {
            return !(x == y);
        }
        #endregion
        public override string ToString()
        {
            return string.Format("[RCFContent] " + Path + ":" + VersionHash);
        }
       
    }
}
