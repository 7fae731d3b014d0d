/*
 * Locates cached manifest files under the content data path and reads them in two ways.
 * GetCourseForSubscription parses the whole file into a CourseVO. GetManifestVersionString avoids
 * a full JSON parse with a string scan. GetJSONObjectStringByKey finds the "contentUnits" key and
 * cuts out its object using FindEndOfJSONObject's brace counting. GetVersionFromJSON then takes
 * the first quoted value after "version" inside that cut.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data.Content;
using System;
using System.IO;
using TORLAVAN.Model;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Core
{
    public class ManifestManager
    {
        const string MANIFESTS_FOLDER = "manifests";

        public static string ManifestFolderName
        {
            get
            {
                return MANIFESTS_FOLDER;
            }
        }

        /// <summary>
        /// Example: externalId "abc" gives ContentDataPath/manifests/abc.dat.
        /// </summary>
        public static string GetManifestStoragePath(string externalId)
        {
            return Path.Combine(Path.Combine(ApplicationProxy.instance.ContentDataPath, MANIFESTS_FOLDER), externalId + ".dat");
        }

        /// <summary>
        /// Returns null for a null subscription or a missing file. The platforms filter is handed
        /// straight to the parser, and the parsed course is linked back to its subscription.
        /// </summary>
        public static CourseVO GetCourseForSubscription(SubscriptionVO subscription, PlatformType[] platforms = null)
        {
            if (subscription != null)
            {
                string path = GetManifestStoragePath(subscription.ExternalId);

                if (FileSystemProxy.instance.Exists(path))
                {
                    CourseVO course = ManifestParser.ParseCourse(JObject.Parse(FileSystemProxy.instance.ReadAllText(path, FileSystemProxy.ErrorResponse.LogErrorAndIgnore)),null,platforms);
                    course?.SetSubscription(subscription);
                    return course;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the text from the start of the key up to, but not including, the brace that
        /// closes the first object after it. Returns "" if the key or the close is not found.
        /// Example: in "a":{"b":1}, key a gives a":{"b":1.
        /// </summary>
        public static string GetJSONObjectStringByKey(string jsonString, string jsonKey)
        {
            int objectStart = jsonString.IndexOf(jsonKey, StringComparison.InvariantCulture);

            if (objectStart != -1)
            {
                int objectEnd = FindEndOfJSONObject(objectStart, jsonString);

                if (objectEnd != -1)
                {
                    return jsonString.Substring(objectStart, objectEnd - objectStart);
                }
            }

            return "";
        }

        /// <summary>
        /// Falls back to "0.0" when no cached manifest exists, which is the version sent for a
        /// first download.
        /// </summary>
        public static string GetManifestVersionString(string filePath)
        {
            var versioningUrl = "0.0";

            if (FileSystemProxy.instance.Exists(filePath))
            {
                string jsonString = FileSystemProxy.instance.ReadAllText(filePath, FileSystemProxy.ErrorResponse.LogErrorAndIgnore);
                string jsonKey = "contentUnits";

                versioningUrl = GetVersionFromJSON(versioningUrl, jsonString, jsonKey);
            }

            return versioningUrl;
        }

        /// <summary>
        /// Tracks brace depth from startIndex and returns the index where depth returns to zero
        /// after at least one opening brace. Braces inside string values are counted too.
        /// </summary>
        private static int FindEndOfJSONObject(int startIndex, string jsonString)
        {
            bool foundClosingBracketAfterOpen = false;

            int indentLevel = 0;
            int stringLength = jsonString.Length;
            for (int i = startIndex; i < stringLength; i++)
            {
                char c = jsonString[i];

                if (c == '{')
                {
                    indentLevel++;
                    foundClosingBracketAfterOpen = true;
                }
                if (c == '}')
                {
                    indentLevel--;
                }
                if (indentLevel == 0)
                {
                    if (foundClosingBracketAfterOpen)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The search only looks inside the object cut out for jsonKey. The skip length is the
        /// length of version plus its closing quote, and the value is the text between the next two
        /// double quotes. Example: "version": "2.1" yields 2.1.
        /// </summary>
        public static string GetVersionFromJSON(string defaultVersionString, string jsonString, string jsonKey)
        {
            string jsonSubstring = GetJSONObjectStringByKey(jsonString, jsonKey);

            const string versionKey = "version";

            var indexStart = jsonSubstring.IndexOf(versionKey, StringComparison.InvariantCulture);

            if (indexStart != -1)
            {
                indexStart += ("version\"").Length;

                var subString = jsonSubstring.Substring(indexStart);

                var doubleQuoteStart = subString.IndexOf('\"') + 1;

                var nextSubString = subString.Substring(doubleQuoteStart);

                var doubleQuoteEnd = nextSubString.IndexOf('\"');

                var version = nextSubString.Substring(0, doubleQuoteEnd);

                return version;
            }

            return defaultVersionString;
        }
    }
}
