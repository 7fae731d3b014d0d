/*
 * Reads the shipped build-info JSON resource once and caches its string fields for the rest of the
 * run. Every property getter checks whether the text asset is still null and, if so, calls Load.
 * This means the first read of any property parses the file and fills all six fields together.
 * Later reads return the cached strings without touching the resource again.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TORLAVAN.Model.Data
{
    /// <summary>A static class to retreive Info about the Unity built application.</summary>
    public static class ApplicationInfo
    {
        /// <summary>Path to the file we ship with our apps that holds the version and build information.</summary>
        public const string kAppBuildInfo = "Data/buildInfo";
        
        /// <summary>
        /// Doubles as the "already loaded" flag: the getters call Load only while this is null.
        /// </summary>
        private static TextAsset textAsset = null;
        /// <summary>
        /// Every cached field starts as an empty string and is overwritten together with the others
        /// when Load runs.
        /// </summary>
        private static string buildNumber = string.Empty;
        private static string versionString = string.Empty;
        private static string streamString = string.Empty;
        private static string versionID = string.Empty;
        private static string rootPath = string.Empty;
        private static string assetBundleVersionId = string.Empty;

        public static string BuildNumber {
            get {
                if (textAsset == null) {
                    Load();
                }
                return buildNumber;
            }
        }

        public static string VersionCode
        {
            get
            {
                if (textAsset == null) {
                    Load();
                }
                return versionString;
            }
        }

        public static string Stream
        {
            get
            {
                if (textAsset == null) {
                    Load();
                }
                return streamString;
            }
        }

        public static string VersionID
        {
            get
            {
                if (textAsset == null) {
                    Load();
                }
                return versionID;
            }
        }

        public static string RootPath
        {
            get
            {
                if (textAsset == null) {
                    Load();
                }
                return rootPath;

            }
        }

        public static string AssetBundleVersionId
        {
            get
            {
                if (textAsset == null) {
                    Load();
                }
                return assetBundleVersionId;
            }
        }

        /// <summary>
        /// Needs the resource to exist and the JSON to hold all six keys. A missing key makes the
        /// JObject indexer return null, and the ToString call on it throws. The fields are not
        /// reset on failure, so a failed load leaves the earlier empty strings in place.
        /// </summary>
        private static void Load()
        {
			textAsset = Resources.Load<TextAsset>(kAppBuildInfo);
			var data = JObject.Parse(textAsset.text);
			versionString = data ["versionString"].ToString ();
			buildNumber = data ["buildNumber"].ToString ();
			streamString = data ["streamString"].ToString ();
			versionID = data ["versionId"].ToString ();
			rootPath = data ["rootPath"].ToString ();
			assetBundleVersionId = data ["assetBundleVersionId"].ToString ();
			Debug.Log("version: " + versionString + "  , buildnumber: " + buildNumber + "  , streamString: " + streamString + "  , versionID: " + versionID + "  , rootPath: " + rootPath);
        }
    }
}
