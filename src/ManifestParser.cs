/*
 * Builds a CourseVO graph from a parsed manifest JObject, bottom-up. It reads RCF libraries and
 * activities first. Then come activity sets, which link activities and attach per-platform bundle
 * content, followed by book spreads, lessons (linking sets and print pages), units (linking
 * lessons) and courses (linking levels to units). Each stage returns a dictionary keyed by id, and
 * later stages resolve ids through the earlier dictionaries, so ParseCourse has to call the stages
 * in this order. Problems are appended to one shared ValidationResult list and logged. A broken
 * entry is usually reported and dropped while parsing continues, and unresolved references are
 * reported and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

/// <summary>
/// Handles parseing manifest.json files into the data contract
/// and handle validation of the manifest
/// </summary>
public static class ManifestParser
{

    #region Private Methods

    /// <summary>
    /// Gets the gradable type from a string.
    /// GradableTypes are used to determine what happens when the activity is completed,
    /// they also let us know where we can find other values such as points or time spent
    /// </summary>
    /// <param name="gradableTypeJToken">Gradable type.</param>
    private static ActivityVO.GradableType ParseGradableType(JToken gradableTypeJToken)
    {
        // A missing token is logged as an error but not added to any error report, and the
        // activity is then treated as non-gradable.
        if (gradableTypeJToken == null)
        {
            DebugUtility.LogError("gradableTypeJToken is null");
            return ActivityVO.GradableType.NonGradable;
        }
        var gradableTypeString = gradableTypeJToken.ToString();

        // Matching is exact and case-sensitive on the token text, so "Story" does not match
        // "story". Like any other unknown value, it falls to the default branch and returns
        // NonGradable without any report.
        switch (gradableTypeString)
        {
            case "item-based":
                return ActivityVO.GradableType.ItemBased;
            case "story":
                return ActivityVO.GradableType.Story;
            case "answer-key":
                return ActivityVO.GradableType.AnswerKey;
            case "closed-gradable":
                return ActivityVO.GradableType.ClosedGradable;
            case "open-gradable":
                return ActivityVO.GradableType.OpenGradable;
            case "game":
                return ActivityVO.GradableType.Game;
            case "non-gradable":
            default:
                return ActivityVO.GradableType.NonGradable;
        }
    }

    /// <summary>
    /// Parses the activity mode.
    /// Activity Mode specifies what "page mode" the activity shall be played in.
    /// Page Modes are a way to determined where in the book the activity shall be placed in.
    /// </summary>
    /// <param name="ativityModeJToken">Ativity mode.</param>
    /// <param name="errorReport">Error report.</param>
    private static ActivitySetVO.ActivityMode ParseActivityMode(JToken ativityModeJToken, IList<ValidationResult> errorReport)
    {
        // Null is both the starting value and the result for an absent token, so a missing
        // activityMode yields Null with no error recorded.
        var activityMode = ActivitySetVO.ActivityMode.Null;
        if (ativityModeJToken == null)
        {
            return activityMode;
        }
        // Matching uses Contains in the order below, and the first listed substring found anywhere
        // wins. "itemBased_practice_v2" gives ItemBasedPractice, and a text containing both
        // "story_reading" and "flashcard" gives StoryReading.
        var ativityModeString = ativityModeJToken.ToString();
        //find match
        if (ativityModeString.Contains("itemBased_practice"))
        {
            activityMode = ActivitySetVO.ActivityMode.ItemBasedPractice;
        }
        else if (ativityModeString.Contains("itemBased_challenge"))
        {
            activityMode = ActivitySetVO.ActivityMode.ItemBasedChallenge;
        }
        else if (ativityModeString.Contains("itemBased_test"))
        {
            activityMode = ActivitySetVO.ActivityMode.ItemBasedTest;
        }
        else if (ativityModeString.Contains("story_reading"))
        {
            activityMode = ActivitySetVO.ActivityMode.StoryReading;
        }
        else if (ativityModeString.Contains("story_comprehension"))
        {
            activityMode = ActivitySetVO.ActivityMode.StoryComprehension;
        }
        else if (ativityModeString.Contains("flashcard"))
        {
            activityMode = ActivitySetVO.ActivityMode.Flashcard;
        }
        else if (ativityModeString.Contains("no-activity-controls"))
        {
            activityMode = ActivitySetVO.ActivityMode.NoActivityControls;
        }
        //Unknown activity mode
        if (activityMode == ActivitySetVO.ActivityMode.Null && !string.IsNullOrEmpty(ativityModeString))
        {
            // Only a non-empty text that matched nothing is reported; an empty string returns Null
            // silently. Either way the caller still receives Null rather than an exception.
            errorReport.Add(new ValidationResult("Unrecognized ActivityMode: " + ativityModeString, "", ValidationType.Error));
        }

        return activityMode;
    }

    /// <summary>
    /// Parses all RCF libraries contained in the RCFVersions array in the manifest and returns a list of all of them
    /// Each RCF libary is a group of assets used to write activities with.
    /// Content in each library will be loaded before launching the first course that depends this libary
    /// </summary>
    /// <returns>The library versions.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="errorReport">Error report.</param>
    private static List<RCFLibrary> ParseLibraryVersions(JObject manifest, IList<ValidationResult> errorReport)
    {
        // Each rcfVersions entry becomes one RCFLibrary, except entries with no first assetBundles
        // element, so the returned list can be shorter than the array.
        var compressed = RCFConstants.CompressedPath;
        var library = manifest.SelectTokens("$.rcfVersions[*]");
        var rcfLibraries = new List<RCFLibrary>();

        // Count() enumerates the lazy query once here and again in the foreach. An absent or empty
        // rcfVersions array is only logged, not added to errorReport, and yields an empty list.
        if (library.Count() == 0)
        {
            DebugUtility.LogError("[ManifestParser]rcfVersions are missing in the manifest");
            return rcfLibraries;
        }
        foreach (var rcfLibrary in library)
        {
            var rootPath = rcfLibrary.SelectToken("$.rootPath").ToString();
            var versionNumber = rcfLibrary.SelectToken("$.version").ToString();
            if (rcfLibrary.SelectToken("$.assetBundles[0]") == null)
            {
                // The version number identifies the library in the message; a library without
                // bundles contributes nothing to the result.
                errorReport.Add(new ValidationResult("Missing assetBundles for rcf library: " + versionNumber, "", ValidationType.Error));
                DebugUtility.LogError("Missing assetBundles for rcf library: " + versionNumber);
            }
            else
            {
                // When a library lists more than one bundle, the first match of each value is used.
                var assetBundlePath = rcfLibrary.SelectTokens("$.assetBundles..path").First().ToString();
                // Like the path, the hash is the first match of a recursive search under
                // assetBundles, at any nesting depth.
                var versionHash = rcfLibrary.SelectTokens("$.assetBundles..versionHash").First().ToString();
                // folderPath is built from the unmodified bundle path, before the replacement on
                // the next line, and only its file name is used afterwards.
                var folderPath = Path.Combine(rootPath, assetBundlePath);
                // Every ".." in the stored bundle path becomes "rcf"; for example
                // "../bundles/core.bundle" becomes "rcf/bundles/core.bundle".
                assetBundlePath = assetBundlePath.Replace("..", "rcf");
                // Only the file name reaches the compressed path. With rootPath "libs/v1" and path
                // "../bundles/core.bundle", the file name is "core.bundle", and compressedPath is
                // RCFConstants.CompressedPath combined with "core.bundle".
                var compressedPath = Path.Combine(compressed, Path.GetFileName(folderPath));
                var css = rcfLibrary.SelectToken("$.css").ToString();
                var lib = new RCFLibrary(versionHash, rootPath, assetBundlePath, compressedPath, versionNumber, css);
                rcfLibraries.Add(lib);
            }
        }
        return rcfLibraries;
    }

    /// <summary>
    /// Parses all BookSpreads and creates a list of spreads that we can index by sourceType.
    /// BookSpreads are sets of images that are considered "backgrounds" to activities
    /// </summary>
    /// <returns>The book spreads.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="errorReport">Error report.</param>
    private static Dictionary<string, BookSpreadVO> ParseBookSpreads(JObject manifest, IList<ValidationResult> errorReport)
    {
        // Maps each spread group's sourceType to its BookSpreadVO; ParseLessons resolves print
        // page references through this dictionary.
        var bookLookup = new Dictionary<string, BookSpreadVO>();
        var pageSpreads = manifest.SelectTokens("$.pageSpreads[*]");
        DebugUtility.Log("PARSING: $.pageSpreads" + pageSpreads.Count());

        foreach (var target in pageSpreads)
        {
            var level = target.SelectToken("$.level").ToString();
            // sourceType is read before the try so the catch below can name the failing group in
            // its messages.
            var sourceType = target.SelectToken("$.sourceType").ToString();
            var rootPath = target.SelectToken("$.rootPath").ToString();
            var spreads = target.SelectTokens("$.spreads[*]");

            try
            {
                // The page list is finished before the BookSpreadVO is created and added, so an
                // exception on any spread leaves no partial entry for this sourceType.
                List<PageSpreadVO> pageSpreadVOs = new List<PageSpreadVO>();
                foreach (var spreadsCollection in spreads)
                {
                    // Every page value must parse as an int. A value such as "3a" makes int.Parse
                    // throw, and the catch drops the whole group, not only that spread.
                    var pageType = spreadsCollection.SelectTokens("$.page[*]").ToList().ConvertAll(s => int.Parse(s.ToString()));
                    var path = spreadsCollection.SelectToken("$.path").ToString();
                    var fileSize = spreadsCollection.SelectToken("$.fileSize").ToString();
                    var tag = spreadsCollection.SelectToken("$.tag").ToString();

                    // The local path keeps the spread's relative path, while the remote path keeps
                    // only its file name under a pages folder. With rootPath "books/L1" and path
                    // "img/p1.jpg", local is "books/L1/img/p1.jpg" and remote is ContentPath
                    // combined with "books/L1/pages/p1.jpg".
                    var localPagePath = Path.Combine(rootPath, path);
                    var remotePagePath = Path.Combine(RCFConstants.ContentPath, Path.Combine(Path.Combine(rootPath, "pages"), Path.GetFileName(localPagePath)));
                    pageSpreadVOs.Add(new PageSpreadVO(tag, fileSize, localPagePath, remotePagePath, pageType));
                }

                var bookSpreadVO = new BookSpreadVO(level, sourceType, pageSpreadVOs);
                // Dictionary.Add throws on a repeated key, so a second group with the same
                // SourceType is reported through the catch and the first one is kept.
                bookLookup.Add(bookSpreadVO.SourceType, bookSpreadVO);

            }
            catch (Exception ex)
            {
                errorReport.Add(new ValidationResult("Error parsing bookspreads for sourceType: " + sourceType, ex, ValidationType.Error));
                DebugUtility.LogError("Error parsing bookspreads for sourceType: " + sourceType + "\n" + ex);
            }
        }

        return bookLookup;
    }


    /// <summary>
    /// Parses all the acitivities contained in the manifest and returns a lits of all the different activities, indexed by activityID
    /// </summary>
    /// <returns>The activities.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="errorReport">Error report.</param>
    private static Dictionary<string, ActivityVO> ParseActivities(JObject manifest, IList<ValidationResult> errorReport)
    {
        // ParseActivitySets resolves activity ids through the returned dictionary, so this has to
        // run before it.
        var activityLookUp = new Dictionary<string, ActivityVO>();
        var activities = manifest.SelectTokens("$.activities[*]").ToList();
        DebugUtility.Log("PARSING: $.activities" + activities.Count);
        foreach (var target in activities)
        {
            // Read before the try so the catch can name the activity in its messages.
            var activityId = target.SelectToken("$.activityId").ToString();
            try
            {
                // The token text is passed on, so an unrecognized gradableType silently becomes
                // NonGradable instead of causing an error.
                var gradableType = ParseGradableType(target.SelectToken("$.gradableType").ToString());
                var thumbnail = target.SelectToken("$.thumbnail").ToString();
                var rootPath = target.SelectToken("$.rootPath").ToString();
                // thumbnail is replaced by its rootPath-joined form, and the remote path below
                // takes its file name from that joined value.
                thumbnail = Path.Combine(rootPath, thumbnail);
                var rcfVersion = target.SelectToken("$.rcfVersion").ToString();
                var minWidthMobile = target.SelectToken("$.minWidthMobile").ToString();
                var pointsAvalibleStr = target.SelectToken("$.pointsAvailable").ToString();
                // Both point fields must be integer text. "10" parses, while "10.5" or a missing
                // field throws, and the catch drops the whole activity with an error.
                int pointsAvalible = int.Parse(pointsAvalibleStr);
                var teacherPointsAvaliableStr = target.SelectToken("$.teacherPointsAvailable").ToString();
                int teacherPointsAvailable = int.Parse(teacherPointsAvaliableStr);
                // Same layout as book spread pages: rootPath "acts/a1" with thumbnail "img/t.png"
                // gives ContentPath combined with "acts/a1/thumbs/t.png".
                var remoteThumbnailPath = Path.Combine(RCFConstants.ContentPath, Path.Combine(Path.Combine(rootPath, "thumbs"), Path.GetFileName(thumbnail)));

                var itemSetsCore = target.SelectToken("$.itemSets.core").Convert();
                var itemSetsExtension = target.SelectToken("$.itemSets.extension").Convert();
                var itemSetsChallenge1 = target.SelectToken("$.itemSets.challenge").Convert();
                var itemSetsChallenge2 = target.SelectToken("$.itemSets.challenge2").Convert();

                var css = target.SelectToken("$.css").ToString();
                var html = target.SelectToken("$.html").ToString();
                var json = target.SelectToken("$.json").ToString();

                var activityVO = new ActivityVO(activityId, gradableType, thumbnail, remoteThumbnailPath, rootPath,
                                                minWidthMobile, pointsAvalible, teacherPointsAvailable, rcfVersion,
                                                itemSetsCore, itemSetsExtension, itemSetsChallenge1, itemSetsChallenge2,
                                                html, json, css);
                // Keyed by the VO's activityID. A repeated id makes Add throw, so the later
                // activity is reported and the first one kept.
                activityLookUp.Add(activityVO.activityID, activityVO);
            }
            catch (Exception ex)
            {
                errorReport.Add(new ValidationResult("Error parsing activity: " + activityId, ex, ValidationType.Error));
                DebugUtility.LogError("Error parsing activity: " + activityId + "\n" + ex);
            }
        }

        return activityLookUp;
    }

    /// <summary>
    /// Parses the activity sets contained in the manifest given the look up table of the manifest. Will look up and link activities mentioned in the actitity set
    /// </summary>
    /// <returns>The activity sets.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="activityLookup">Activity lookup.</param>
    private static Dictionary<string, ActivitySetVO> ParseActivitySets(JObject manifest, Dictionary<string, ActivityVO> activityLookup, List<ValidationResult> errorReport, PlatformType[] platforms = null)
    {
        // Each set resolves its activity ids through activityLookup and builds download content
        // from its own assetBundles array, then hands that content to every linked activity.
        var activitySetLookup = new Dictionary<string, ActivitySetVO>();

        var activitySets = manifest.SelectTokens("$.activitySets[*]");
        DebugUtility.Log("PARSING: $.activitySets" + activitySets.Count());

        foreach (var target in activitySets)
        {
            var activitySetID = target.SelectToken("$.activitySetId").ToString();
            try
            {
                var title = target.SelectToken("$.title").ToString();
                var activityMode = ParseActivityMode(target.SelectToken("$.activityMode"), errorReport);
                // sourceType is split on commas without trimming: "A,B" gives "A" and "B", while
                // "A, B" gives "A" and " B".
                var sourceType = new List<string>(target.SelectToken("$.sourceType").ToString().Split(','));
                var rootPath = target.SelectToken("$.rootPath").ToString();
                // These six size values are not read from the manifest; every set is constructed
                // with -1 for all of them.
                var maxUrl = -1f;
                var maxUrlSize = -1f;
                var itemSetCoreMaxSize = -1;
                var itemSetExtensionMaxSize = -1;
                var itemSetChallenge1MaxSize = -1;
                var itemSetChallenge2MaxSize = -1;

                var activityIDs = target.SelectTokens("$.activities[*]").Convert();
                var printPageReference = target.SelectTokens("$.printPageReference[*]")?.Convert().ToList();
                // Ids missing from activityLookup, including activities dropped earlier for parse
                // errors, are reported and left out of this list.
                var activities = GetActivityLinks(activitySetID, activityLookup, activityIDs, errorReport);

                var dependencies = target.SelectTokens("$.assetBundles[*]").ToList();
                // Content is derived from the linked activities' root paths, so an activity that
                // failed to link contributes no content.
                var contents = GetDependencyLinks(activitySetID, rootPath, activities, dependencies, errorReport, platforms);

                //now that we have the dependent content we link the content to each activity
                foreach (var target2 in activities)
                {
                    // The same contents list is passed to each activity of this set.
                    target2.AddContent(contents);
                }

                var activitySetVO = new ActivitySetVO(activitySetID, title, rootPath, activityMode, activities, printPageReference, sourceType, maxUrl, maxUrlSize,
                                                      itemSetChallenge1MaxSize, itemSetChallenge2MaxSize, itemSetCoreMaxSize, itemSetExtensionMaxSize);

                // A repeated activitySetId makes Add throw and the first set stays in the lookup.
                // Because AddContent already ran above, the duplicate set's activities have
                // received its content by the time the set itself is rejected.
                activitySetLookup.Add(activitySetVO.ActivitySetID, activitySetVO);
            }
            catch (Exception ex)
            {
                errorReport.Add(new ValidationResult("Error parsing activitySet: " + activitySetID, ex, ValidationType.Error));
                DebugUtility.LogError("Error parsing activitySet: " + activitySetID + "\n" + ex);
            }
        }
        return activitySetLookup;
    }


    /// <summary>
    /// Looks up and returns a list of activities requested by an activity set
    /// </summary>
    /// <returns>The activity links.</returns>
    /// <param name="activitySetId">Activity set identifier.</param>
    /// <param name="activityLookup">Activity lookup.</param>
    /// <param name="activities">Activities.</param>
    /// <param name="errorReport">Error report.</param>
    private static List<ActivityVO> GetActivityLinks(string activitySetId, IDictionary<string, ActivityVO> activityLookup, IEnumerable<string> activities, IList<ValidationResult> errorReport)
    {
        // Order and repeats in the id list are kept. Unknown ids are reported, while ids mapped to
        // a null value are skipped without any report.
        var activityList = new List<ActivityVO>();
        foreach (var activityID in activities)
        {
            if (activityLookup.ContainsKey(activityID))
            {
                var activityVO = activityLookup[activityID];
                if (activityVO != null)
                {
                    activityList.Add(activityVO);
                }
            }
            else
            {
                errorReport.Add(new ValidationResult("Cannot find activity '" + activityID + "' mentioned in actvitySet: " + activitySetId, "", ValidationType.Error));
                DebugUtility.LogError("Cannot find activity '" + activityID + "' mentioned in actvitySet: " + activitySetId);
            }
        }
        return activityList;
    }

    /// <summary>
    /// Parses the assetBundle content needed to be downloaded when playing an activity
    /// </summary>
    /// <returns>The dependency links.</returns>
    /// <param name="activitySetId">Activity set identifier.</param>
    /// <param name="remoteRootPath">Remote root path.</param>
    /// <param name="activityLinks">Activity links.</param>
    /// <param name="dependencies">Dependencies.</param>
    /// <param name="errorReport">Error report.</param>
    private static List<RCFContent> GetDependencyLinks(string activitySetId, string remoteRootPath, IList<ActivityVO> activityLinks, IList<JToken> dependencies, IList<ValidationResult> errorReport, PlatformType[] platforms)
    {
        // With no platforms given, content is produced only for RCFContent.CurrentPlatform.
        if (platforms == null || platforms.Length == 0)
        {
            platforms = new[] { RCFContent.CurrentPlatform };
        }

        var dependencyList = new List<RCFContent>();
        // Records root paths already handled, so activities in one set that share a localRootPath
        // produce content only once.
        var rootPaths = new List<string>();
        foreach (var activity in activityLinks)
        {
            var currentRootPath = activity.localRootPath;
            if (rootPaths.Contains(currentRootPath))
            {
                continue;
            }
            // Each dependency yields one content object per platform for each distinct root path;
            // two roots, three bundles and two platforms give twelve entries.
            foreach (var target in dependencies)
            {
                try
                {
                    rootPaths.Add(currentRootPath);
                    // fileSize is read as an invariant-culture decimal, multiplied by 1000 and
                    // rounded with Math.Round's default to-even mode. "2.5" gives 2500, "1.0625"
                    // gives 1062.5, which rounds to 1062, and "1.1875" rounds to 1188.
                    var fileSize = (long)Math.Round(Double.Parse(target.SelectToken("$.fileSize").ToString(), CultureInfo.InvariantCulture) * 1000);
                    var tag = target.SelectToken("$.tag").ToString();

                    // Path and hash are re-read on each platform pass, so every platform gets the
                    // same values and differs only in the content type created.
                    foreach (var os in platforms)
                    {
                        var path = target.SelectToken("$.path").ToString();
                        var compressedHash = target.SelectToken("$.versionHash").ToString();
                        switch (os)
                        {
                            case PlatformType.Desktop:
                                dependencyList.Add(new DesktopContent(fileSize, path, compressedHash, tag, remoteRootPath, currentRootPath));
                                break;

                            case PlatformType.Mobile:
                                dependencyList.Add(new MobileContent(fileSize, path, compressedHash, tag, remoteRootPath, currentRootPath));
                                break;
                            default:
                                // An unlisted platform throws into the catch below, which reports
                                // this dependency. Entries already added for earlier platforms in
                                // the same pass stay in the list.
                                throw new Exception("not defined");
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorReport.Add(new ValidationResult("Error parsing dependency for activitySet '" + activitySetId, ex, ValidationType.Error));
                    DebugUtility.LogError("Error parsing dependency for activitySet '" + activitySetId + "\n" + ex);
                }

            }
        }
        return dependencyList;
    }


    /// <summary>
    /// Parses the lessons contained in the manifest.
    /// </summary>
    /// <returns>The lessons.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="activitySetLookup">Activity set lookup.</param>
    /// <param name="bookLookup">Book lookup.</param>
    /// <param name="errorReport">Error report.</param>
    private static Dictionary<string, LessonVO> ParseLessons(JObject manifest, IDictionary<string, ActivitySetVO> activitySetLookup,
                                                             IDictionary<string, BookSpreadVO> bookLookup, IList<ValidationResult> errorReport)
    {
        // Lessons link activity sets by id and print page references by sourceType, so
        // activitySetLookup and bookLookup must both be built first.
        var unitLookup = new Dictionary<string, LessonVO>();
        var lessons = manifest.SelectTokens("$.lessons[*]");
        DebugUtility.Log("PARSING: $.lessons" + lessons.Count());

        foreach (var target in lessons)
        {
            var lessonId = target.SelectToken("$.lessonId").ToString();
            try
            {
                var title = target.SelectToken("$.title").ToString();
                var label = target.SelectToken("$.label").ToString();
                var activitySetIDs = target.SelectTokens("$.activitySets[*]").ToList().Convert();
                var activitySets = new List<ActivitySetVO>();
                foreach (var activitySetId in activitySetIDs)
                {
                    // Unknown set ids are reported and skipped; ids found with a null value are
                    // skipped silently.
                    if (activitySetLookup.ContainsKey(activitySetId))
                    {
                        var activitySetVO = activitySetLookup[activitySetId];
                        if (activitySetVO != null)
                        {
                            activitySets.Add(activitySetVO);
                        }
                    }
                    else
                    {
                        errorReport.Add(new ValidationResult("Cannot find activitySet '" + activitySetId + "' mentioned in lesson: " + lessonId, "", ValidationType.Error));
                        DebugUtility.LogError("Cannot find activitySet '" + activitySetId + "' mentioned in lesson: " + lessonId);
                    }
                }

                var printPageReferences = new List<PrintPageReference>();


                // A print page reference is kept only when its sourceType is a key in bookLookup,
                // which holds only spread groups that parsed without error.
                foreach (var printPageReference in target.SelectTokens("$.printPageReference[*]"))
                {
                    var sourceType = printPageReference.SelectToken("$.sourceType").ToString();
                    if (bookLookup.ContainsKey(sourceType))
                    {
                        // Page numbers are checked separately. Bad entries are reported, but the
                        // reference is still added with the numbers that did parse.
                        printPageReferences.Add(new PrintPageReference(CreatePageNumberList(printPageReference.SelectTokens("$.pageNumber[*]")
                                               , errorReport), sourceType, bookLookup[sourceType]));
                    }
                    else
                    {
                        errorReport.Add(new ValidationResult("PrintPageReference: reference '" + sourceType + "' not found in manifest", "", ValidationType.Error));
                        // Recorded as an error in the report even though the log call uses the
                        // warning level.
                        DebugUtility.LogWarning("PrintPageReference: " + sourceType + " not found in manifest");
                    }
                }

                var lessonVO = new LessonVO(lessonId, title, label, activitySets, printPageReferences);

                // A repeated lessonId makes Add throw; the catch reports it and keeps the first
                // lesson.
                unitLookup.Add(lessonVO.lessonID, lessonVO);
            }
            catch (Exception ex)
            {
                errorReport.Add(new ValidationResult("Error parsing lesson: " + lessonId, ex, ValidationType.Error));
                DebugUtility.LogError("Error parsing lesson: " + lessonId + "\n" + ex);
            }
        }
        return unitLookup;
    }

    /// <summary>
    /// Returns true if a page number is an integer and adds this to the list of allowed pages on can print from the lesson
    /// </summary>
    /// <returns>The page number list.</returns>
    /// <param name="numberList">Number list.</param>
    /// <param name="errorReport">Error report.</param>
    private static List<int> CreatePageNumberList(IEnumerable<JToken> numberList, IList<ValidationResult> errorReport)
    {
        // Entries are converted one by one, so a bad one does not stop the rest: ["1", "2.5", "x",
        // "4"] yields [1, 4] plus two errors. An empty array yields an empty list with no error;
        // only a null sequence is reported as missing.
        var returnList = new List<int>();
        if (numberList != null)
        {
            foreach (var page in numberList)
            {
                int pageNumber;
                if (int.TryParse(page.ToString(), out pageNumber))
                {
                    returnList.Add(pageNumber);
                }
                else
                {
                    errorReport.Add(new ValidationResult("'" + page + "' is not a pageNumber in print page reference! Page numbers need to be whole numbers.", "", ValidationType.Error));
                    DebugUtility.LogError("'" + page + "' is not a pageNumber in print page reference!");
                }

            }
        }
        else
        {
            errorReport.Add(new ValidationResult("PageNumber array missing in page reference!", "", ValidationType.Error));
            DebugUtility.LogError("Missing pageNumber[] in print page reference!");
        }
        return returnList;
    }

    /// <summary>
    /// Parses the units
    /// </summary>
    /// <returns>The units.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="lessonLookup">Lesson look up.</param>
    /// <param name="errorReport">Error report.</param>
    private static Dictionary<string, UnitVO> ParseUnits(JObject manifest, Dictionary<string, LessonVO> lessonLookup, IList<ValidationResult> errorReport)
    {
        // Units link lessons by id, so ParseLessons must run first.
        var unitLookup = new Dictionary<string, UnitVO>();
        var units = manifest.SelectTokens("$.units[*]");
        DebugUtility.Log("PARSING: $.units" + units.Count());

        foreach (var target in units)
        {
            var unitId = target.SelectToken("$.unitId").ToString();
            try
            {
                var title = target.SelectToken("$.title").ToString();
                var labelJTokenId = target.SelectToken("$.islandAssetID.label");
                // Both islandAssetID and its label are optional; either missing gives an empty
                // label, which passes the check below.
                var labelId = labelJTokenId == null ? "" : labelJTokenId.ToString();
                // A non-empty label must be a positive integer. "3" passes, while "0", "-2" or
                // "abc" are reported, but the unit is still built with the label text unchanged.
                if ((!int.TryParse(labelId, out var labelNumber) || labelNumber <= 0) && !string.IsNullOrEmpty(labelId))
                {
                    errorReport.Add(new ValidationResult($"Invalid island label: '{labelId}' for unit {title}", "", ValidationType.Error));
                    DebugUtility.LogWarning($"Invalid island label: '{labelId}' for unit {title}");
                }

                var uriId = target.SelectToken("$.islandAssetID.URI");
                // The URI is optional, becomes an empty string when absent, and is not validated.
                var uri = uriId == null ? "" : uriId.ToString();

                var label = target.SelectToken("$.label").ToString();
                var lessonIds = target.SelectTokens("$.lessons[*]").ToList().ConvertAll(lesson => lesson.ToString());
                var lessons = new List<LessonVO>();
                foreach (var lessonID in lessonIds)
                {
                    // Unknown lesson ids are reported and skipped; ids mapped to null are skipped
                    // silently.
                    if (lessonLookup.ContainsKey(lessonID))
                    {
                        var lessonVO = lessonLookup[lessonID];
                        if (lessonVO != null)
                        {
                            lessons.Add(lessonVO);
                        }
                    }
                    else
                    {
                        errorReport.Add(new ValidationResult("Cannot find lesson '" + lessonID + "' mentioned in unit: " + unitId, "", ValidationType.Error));
                        DebugUtility.LogError("Cannot find lesson '" + lessonID + "' mentioned in unit: " + unitId);
                    }
                }

                var unitVO = new UnitVO(unitId, labelId, uri, lessons, title, label);

                // A repeated unitId makes Add throw; the catch reports it and keeps the first
                // unit.
                unitLookup.Add(unitVO.unitID, unitVO);
            }
            catch (Exception ex)
            {
                errorReport.Add(new ValidationResult("Error parsing unit: " + unitId, ex, ValidationType.Error));
                DebugUtility.LogError("Error parsing unit: " + unitId + "\n" + ex);
            }
        }
        return unitLookup;
    }

    /// <summary>
    /// Parses the courses
    /// </summary>
    /// <returns>The courses.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="libraries">Libraries.</param>
    /// <param name="unitLookup">Unit lookup.</param>
    /// <param name="lessonLookup">Lesson lookup.</param>
    /// <param name="activitySetLookup">Activity set lookup.</param>
    /// <param name="activityLookup">Activity lookup.</param>
    /// <param name="bookLookup">Book lookup.</param>
    /// <param name="errorReport">Error report.</param>
    private static Dictionary<string, CourseVO> ParseCourses(JObject manifest, IList<RCFLibrary> libraries,
                                                             IDictionary<string, UnitVO> unitLookup, IDictionary<string, LessonVO> lessonLookup,
                                                             IDictionary<string, ActivitySetVO> activitySetLookup, IDictionary<string, ActivityVO> activityLookup,
                                                             IDictionary<string, BookSpreadVO> bookLookup, IList<ValidationResult> errorReport)
    {
        // Each contentUnits entry becomes one CourseVO keyed by its series. Every course receives
        // the full shared lookups and libraries, not only the parts its levels reference.
        var courseLookup = new Dictionary<string, CourseVO>();
        var courseObject = manifest.SelectTokens("$.contentUnits[*]");
        DebugUtility.Log("PARSING: $.contentUnits" + courseObject.Count());

        foreach (var target in courseObject)
        {
            var projectType = target.SelectToken("$.projectType").ToString();
            var series = target.SelectToken("$.series").ToString();
            var levels = target.SelectTokens("$.levels[*]");
            var levelsList = new List<LevelVO>();

            foreach (var level in levels)
            {
                // Assigned before the try so the catch has a name for its messages even when
                // reading the level fails early.
                var levelDisplayName = "NoDisplayNameFound";
                try
                {
                    levelDisplayName = level.SelectToken("$.displayName")?.ToString();
                    var levelString = level.SelectToken("$.contentLevel")?.ToString();
                    // contentLevel is preferred. When it is missing or empty, the level property
                    // is used instead, and if both are absent the empty or null value is passed on
                    // as is.
                    if (string.IsNullOrEmpty(levelString))
                    {
                        //Check for older contentUnits for its level property
                        levelString = level.SelectToken("$.level")?.ToString();
                    }

                    var unitIds = level.SelectTokens("$.units[*]")?.Convert();

                    var units = new List<UnitVO>();
                    // Unresolved unit ids are reported with the level's display name, not the
                    // course's series.
                    foreach (var unitId in unitIds)
                    {
                        if (unitLookup.ContainsKey(unitId))
                        {
                            var unitVO = unitLookup[unitId];
                            if (unitVO != null)
                            {
                                units.Add(unitVO);
                            }
                        }
                        else
                        {
                            errorReport.Add(new ValidationResult("Cannot find unit '" + unitId + "' mentioned in level: " + levelDisplayName, "", ValidationType.Error));
                            DebugUtility.LogError("Cannot find unit '" + unitId + "' mentioned in level: " + levelDisplayName);
                        }
                    }
                    // A level is added even when none of its unit ids resolve; it then carries an
                    // empty unit list.
                    var levelVO = new LevelVO(levelDisplayName, levelString, units);
                    levelsList.Add(levelVO);
                }
                catch (Exception ex)
                {
                    // A failing level is reported and skipped, and the course is still built from
                    // the remaining levels.
                    errorReport.Add(new ValidationResult("Error parsing level: " + levelDisplayName, ex, ValidationType.Error));
                    DebugUtility.LogError("Error parsing level: " + levelDisplayName + "\n" + ex);
                }
            }

            // The manifest-wide islands token is wrapped under an "islands" key in a new object
            // for each course, so every course gets the same island data regardless of its levels.
            var islandTargets = manifest.SelectToken("$.islands");
            var islandTargetsIndividual = new JObject
            {
                {"islands", islandTargets}
            };


            var courseVO = new CourseVO(projectType, series, libraries, levelsList, unitLookup, lessonLookup, activityLookup, activitySetLookup, bookLookup, islandTargetsIndividual);
            courseLookup.Add(courseVO.Series, courseVO);
        }
        return courseLookup;
    }


    #endregion //Private Methods


    #region Public Methods

    /// <summary>
    /// Parses the manifest.
    /// </summary>
    /// <returns>The manifest.</returns>
    /// <param name="manifest">Manifest.</param>
    /// <param name="errorReport">Error report.</param>
    public static CourseVO ParseCourse(JObject manifest, List<ValidationResult> errorReport = null, PlatformType[] platforms = null)
    {
        // Without a caller-supplied list, results go into a local list the caller cannot inspect.
        // Pass a list to receive them; results are appended to it.
        if (errorReport == null)
        {
            errorReport = new List<ValidationResult>();
        }

        DebugUtility.Log("PARSING MANIFEST! \n");

        // start parsing
        var libraries = ParseLibraryVersions(manifest, errorReport);
        // The call order follows the id references. Activities come before activity sets; sets and
        // book spreads come before lessons; lessons come before units; and all of them come before
        // courses. Book spreads do not depend on activities or sets, so only their position before
        // ParseLessons matters.
        var activityLookup = ParseActivities(manifest, errorReport);

        var activitySetLookup = ParseActivitySets(manifest, activityLookup, errorReport, platforms);
        var bookLookup = ParseBookSpreads(manifest, errorReport);

        var lessonLookup = ParseLessons(manifest, activitySetLookup, bookLookup, errorReport);
        var unitLookup = ParseUnits(manifest, lessonLookup, errorReport);

        var courseLookup = ParseCourses(manifest, libraries, unitLookup, lessonLookup, activitySetLookup, activityLookup,
                                        bookLookup, errorReport);


        // The course is whichever value the dictionary enumerates first. With one contentUnits
        // entry that is that course; with none the result is null.
        var course = courseLookup.Values.FirstOrDefault();

        if (course != null)
        foreach (var unit in unitLookup)
        {
            // Every parsed unit gets the chosen course's Manifest, including units that no level
            // of that course references. Nothing is set when no course was parsed.
            unit.Value.SetManifest(course.Manifest);
        }

        if (courseLookup.Count > 1)
        {
            // Extra courses are only reported; the first course is still returned and the others
            // are discarded.
            errorReport.Add(new ValidationResult("More than one course in manifest not supported!", "", ValidationType.Error));
            DebugUtility.LogError("More than one course in manifest not supported! (Manifest has " + courseLookup.Count + ", using first)");
        }
        return course;
    }

    #endregion //Public Methods


}
