/*
 * Prices avatar items, converts medal gains into craft points, and stores which items a student
 * owns in each course. A price takes the craft-point value of every medal available in the current
 * course, divides it among all items in proportion to their cost factors, and rounds it up to a
 * multiple of five. Owned items are saved as a small JSON file of item ids under the student path
 * and matched back against the full item list on load; all file access goes through
 * FileSystemProxy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Content;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Model
{
    public static class ItemCostHelper
    {
        private const string FILENAME_EXTENSION = ".dat";
        /// <summary>
        /// Craft points for each medal colour, looked up by GetCraftPointsForMedal.
        /// </summary>
        public const int POINTS_FOR_BLUE = 50;
        public const int POINTS_FOR_GREEN = 75;
        public const int POINTS_FOR_BRONZE = 100;
        public const int POINTS_FOR_SILVER = 250;
        public const int POINTS_FOR_GOLD = 500;
        /// <summary>
        /// Divisor applied to the medal pool in CalculatePrice; at 1 the whole pool is spread over
        /// all items.
        /// </summary>
        public const float ITEM_COVERAGE_FACTOR = 1f;

        /// <summary>
        /// Example: 2 gold and 4 silver available medals give 2*500 + 4*250 = 2000 points. With
        /// cost factors summing to 7, each factor unit is worth about 285.71, so an item with cost
        /// factor 3 comes to 857.14, which rounds up to 860.
        /// </summary>
        public static int CalculatePrice(AvatarItemAsset item, List<AvatarItemAsset> allItems)
        {
            int totalCostFactor = 0;
            for (int i = 0; i < allItems.Count; i++)
            {
                totalCostFactor += allItems[i].CostFactor;
            }

            MedalCount medals = StudentProgressProxy.instance.GetTotalAvailableMedalCount(CourseProxy.instance.CurrentCourse);
            float itemWorth =
                (medals.Blue * GetCraftPointsForMedal(Medal.Blue) 
                + medals.Green * GetCraftPointsForMedal(Medal.Green) 
                + medals.Bronze * GetCraftPointsForMedal(Medal.Bronze) 
                + medals.Silver * GetCraftPointsForMedal(Medal.Silver) 
                + medals.Gold * GetCraftPointsForMedal(Medal.Gold)) 
                / ITEM_COVERAGE_FACTOR / totalCostFactor;
            return RoundToFive(item.CostFactor * itemWorth);
        }

        /// <summary>
        /// Gaining a higher medal also pays for each lower medal skipped: going from Bronze to Gold
        /// gives 250 + 500 = 750, and reaching Gold from anything other than Bronze or Silver gives
        /// 850. Unlisted deltas give 0.
        /// </summary>
        public static int GetCraftPoints(Medal previousMedal, MedalState medalDelta)
        {
            switch (medalDelta)
            {
                case MedalState.GainedBronze:
                    return GetCraftPointsForMedal(Medal.Bronze);
                case MedalState.GainedSilver:
                    return previousMedal == Medal.Bronze ? 
                        GetCraftPointsForMedal(Medal.Silver) : GetCraftPointsForMedal(Medal.Silver) + GetCraftPointsForMedal(Medal.Bronze);
                case MedalState.GainedGold:
                    return previousMedal == Medal.Silver
                        ? GetCraftPointsForMedal(Medal.Gold)
                        : previousMedal == Medal.Bronze
                            ? GetCraftPointsForMedal(Medal.Silver) + GetCraftPointsForMedal(Medal.Gold)
                            : GetCraftPointsForMedal(Medal.Gold) + GetCraftPointsForMedal(Medal.Silver) + GetCraftPointsForMedal(Medal.Bronze);
                case MedalState.GainedGreen:
                    return GetCraftPointsForMedal(Medal.Green);
                case MedalState.GainedBlue:
                    return GetCraftPointsForMedal(Medal.Blue);
                default:
                    return 0;
            }
        }
        
        /// <summary>
        /// Gives the same amounts as GetCraftPoints, but as one entry per medal earned, lowest
        /// first, so the entries add up to that total; unlisted deltas give a single 0 entry.
        /// </summary>
        public static int[] GetCraftPointsSplit(Medal previousMedal, MedalState medalDelta)
        {
            switch (medalDelta)
            {
                case MedalState.GainedBronze:
                    return new [] {GetCraftPointsForMedal(Medal.Bronze)};
                case MedalState.GainedSilver:
                    return previousMedal == Medal.Bronze ? 
                        new []{GetCraftPointsForMedal(Medal.Silver)} : new []{GetCraftPointsForMedal(Medal.Bronze), GetCraftPointsForMedal(Medal.Silver)};
                case MedalState.GainedGold:
                    return previousMedal == Medal.Silver
                        ? new []{GetCraftPointsForMedal(Medal.Gold)}
                        : previousMedal == Medal.Bronze
                            ? new []{GetCraftPointsForMedal(Medal.Silver), GetCraftPointsForMedal(Medal.Gold)}
                            : new []{GetCraftPointsForMedal(Medal.Bronze), GetCraftPointsForMedal(Medal.Silver), GetCraftPointsForMedal(Medal.Gold)};
                case MedalState.GainedGreen:
                    return new []{GetCraftPointsForMedal(Medal.Green)};
                case MedalState.GainedBlue:
                    return new []{GetCraftPointsForMedal(Medal.Blue)};
                default:
                    return new int[1];
            }
        }

        public static int GetCraftPoints(ProgressDelta progressChanges)
        {
            return GetCraftPoints(progressChanges.PreviousMedal, progressChanges.MedalDelta);
        }

        /// <summary>
        /// Rounds up to a multiple of 5: 857.14 becomes 860, and 150 stays 150.
        /// </summary>
        private static int RoundToFive(float factor)
        {
            return Mathf.CeilToInt(factor / 5f) * 5;
        }

        /// <summary>
        /// The file name is "i" followed by the student id, the course id and the extension,
        /// matching SaveToDisk and LoadFromDisk; a missing file simply leaves Delete returning
        /// false.
        /// </summary>
        public static void DeleteStoredItems(string studentId, string courseId)
        {
            string path = Path.Combine(RCFConstants.StudentPath, "i" + studentId + courseId + FILENAME_EXTENSION);
            FileSystemProxy.instance.Delete(path);
        }

        /// <summary>
        /// Builds JSON by hand in the form {"c":["id1","id2"]}, putting a comma before every id but
        /// the first; an empty list writes an empty array. WriteAllText catches its own write
        /// failures, so this catch sees errors from building the text or from creating the folder.
        /// </summary>
        public static void SaveToDisk(string studentId, string courseId, List<AvatarItemAsset> items)
        {
            StringBuilder sb = new StringBuilder("");
            string path = Path.Combine(RCFConstants.StudentPath, "i" + studentId + courseId + FILENAME_EXTENSION);
            try
            {
                sb.Append("{\n\"c\":[\n");
                bool isFirst = true;
                foreach (AvatarItemAsset avatarItem in items)
                {
                    if (!isFirst) sb.Append(",\n");
                    isFirst = false;
                    sb.Append("\"");
                    sb.Append(avatarItem.id);
                    sb.Append("\"");
                }
                sb.Append("\n]\n}");
                FileSystemProxy.instance.WriteAllText(path, sb.ToString());
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error writing meta file: " + path + "\n" + sb + "\n" + e);
            }
        }

        public static void LoadFromDisk(string studentId, string courseId, List<AvatarItemAsset> ownedItems, List<AvatarItemAsset> allItems)
        {
            string path = Path.Combine(RCFConstants.StudentPath, "i" + studentId + courseId + FILENAME_EXTENSION);
            // Ignore turns a missing or unreadable file into an empty string, so nothing is added;
            // malformed JSON still makes JObject.Parse throw to the caller.
            string jsonContent = FileSystemProxy.instance.ReadAllText(path, FileSystemProxy.ErrorResponse.Ignore);
            if (!string.IsNullOrEmpty(jsonContent))
            {
                // Collects every element of the top-level "c" array.
                List<JToken> ids = JObject.Parse(jsonContent).SelectTokens("$.c[*]").ToList();

                // Matches ids against allItems case-insensitively and appends each matched item at
                // most once, in allItems order. Items already in ownedItems are kept, and ids with
                // no matching item are skipped.
                for (int i = 0; i < allItems.Count; i++)
                {
                    for (int j = 0; j < ids.Count; j++)
                    {
                        if (string.Equals(allItems[i].id, ids[j].ToString(), System.StringComparison.OrdinalIgnoreCase) 
                            && !ownedItems.Contains(allItems[i]))
                        {
                            ownedItems.Add(allItems[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any medal value not listed gives 0 points.
        /// </summary>
        private static int GetCraftPointsForMedal(Medal medal)
        {
            switch (medal)
            {
                case Medal.Green:
                    return POINTS_FOR_GREEN;
                case Medal.Blue:
                    return POINTS_FOR_BLUE;
                case Medal.Bronze:
                    return POINTS_FOR_BRONZE;
                case Medal.Silver:
                    return POINTS_FOR_SILVER;
                case Medal.Gold:
                    return POINTS_FOR_GOLD;
                default:
                    return 0;
            }
        }
    }
}
