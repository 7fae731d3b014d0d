// Stands in for the ACE learning servers (aceapi/ACEApi/Api/v1/torlavan and api/acecoreapi/api/v1/unityframework, same
// answers on both): subscription mapping, course manifests, player data, activity results, medals, class rewards, avatar
// items, open-gradable answers and their notifications, portal redirects and the app build version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>The user the call is about: its userId field when the caller may act for that user (itself, or a teacher), else the caller.</summary>
        string Subject(Call c)
        {
            string id = c["userId"];
            return string.IsNullOrEmpty(id) || id == c.User.Id || (c.User.IsTeacher && State.UserById(id) != null) ? (string.IsNullOrEmpty(id) ? c.User.Id : id) : null;
        }

        JObject Progress(Call c) => Subject(c) == null ? null : State.ProgressOf(Subject(c), c["contentUnitId"]);

        static Reply Forbidden() => Error(403, "forbidden", "The caller may not act for this user.");

        JObject Manifest(string contentUnitId)
        {
            Course course = State.CourseById(contentUnitId);
            string file = course == null ? null : Path.Combine(Home, "Data", course.Manifest);
            return file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>GET getapplicationbuildversion?productType: updateType and the latest builds as a JSON string.</summary>
        Reply BuildVersion(Call c)
        {
            JToken v = State.AppVersion[c["productType"] ?? ""];
            if (v == null)
                return Error(404, "unknownproduct", "No build version for " + c["productType"]);
            return Json(new JObject { ["updateType"] = v["updateType"], ["updateMessage"] = v["builds"].ToString(Formatting.None) });
        }

        /// <summary>GET account/redirect?accessToken&amp;refreshToken&amp;page[&amp;classId]: redirects to the portal page.</summary>
        Reply RedirectUser(Call c)
        {
            if (!State.Sessions.Any(s => s.Access == c["accessToken"] && s.AccessExpires > DateTime.Now))
                return Error(401, "unauthorized", "A valid access token is needed.");
            return Redirect(Root + "portal/" + Uri.EscapeDataString(c["page"] ?? "") + (c["classId"] == null ? "" : "?classId=" + Uri.EscapeDataString(c["classId"])));
        }

        /// <summary>GET identifyuser: the bundles of the user's active subscriptions, with the user's force-migrate flag.
        /// Every user signs in on the platform this stand-in serves.</summary>
        Reply IdentifyUser(Call c)
        {
            return Json(new JArray(State.ActiveSubscriptions(c.User.Id).Select(s => s.BundleId).Distinct()
                .Select(b => new JObject { ["productBundleId"] = b, ["isSolrarelPlatform"] = true, ["isForceMigrate"] = c.User.ForceMigrate })));
        }

        /// <summary>GET getcoursecontent / manifest/getrcfmanifest?contentUnitId&amp;manifestVersion: the manifest, or a short
        /// no-update answer when the client already holds this version. Only for subscribers.</summary>
        Reply GetCourseContent(Call c)
        {
            if (!State.Subscribed(c.User.Id, c["contentUnitId"]))
                return Error(403, "nosubscription", "The user has no subscription to this course.");
            JObject manifest = Manifest(c["contentUnitId"]);
            if (manifest == null)
                return Error(404, "nocontent", "No manifest for " + c["contentUnitId"]);
            string version = (string)manifest.SelectToken("contentUnits[0].version");
            if (version != null && version == c["manifestVersion"])
                return Json(new JObject { ["result"] = "NoUpdate", ["version"] = version });
            return Json(manifest);
        }

        /// <summary>GET getactivityresults?userId&amp;contentUnitId.</summary>
        Reply GetActivityResults(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            return Json(new JObject { ["userId"] = Subject(c), ["contentUnitId"] = c["contentUnitId"], ["activityPlays"] = new JArray(((JObject)p["results"]).Properties().Select(x => x.Value)) });
        }

        /// <summary>POST storeactivityresult {userId, contentUnitId, activitySetId, score, complete, timeSpent, answers}.</summary>
        Reply StoreActivityResult(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            string set = c["activitySetId"];
            var results = (JObject)p["results"];
            var r = (JObject)results[set] ?? new JObject { ["activitySetId"] = set, ["playCount"] = 0, ["highScore"] = 0, ["totalScore"] = 0, ["complete"] = false };
            int score = c.Int("score");
            r["playCount"] = (int)r["playCount"] + 1;
            r["highScore"] = Math.Max((int)r["highScore"], score);
            r["totalScore"] = (int)r["totalScore"] + score;
            r["complete"] = (bool)r["complete"] || c.Flag("complete");
            r["timeSpent"] = c["timeSpent"];
            // Hybrid answers of non-platform users come as the whole body, keyed by the activity id.
            JToken answers = c.Fields.GetValue("answers", StringComparison.OrdinalIgnoreCase) ?? (c.Body is JObject b && b["activitySetId"] == null ? b : null);
            if (answers != null)
                r["answers"] = answers;
            results[set] = r;
            return Json(new JObject { ["result"] = true, ["activityPlay"] = r });
        }

        /// <summary>POST createuserrewardforactivityplay {userId, contentUnitId, activitySetId, value, tag}: a medal.</summary>
        Reply ActivityMedal(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            ((JArray)p["medals"]).Add(new JObject { ["activitySetId"] = c["activitySetId"], ["tag"] = c["tag"], ["value"] = c["value"], ["dateAwarded"] = Iso(DateTime.Now) });
            return Json(new JObject { ["result"] = true });
        }

        /// <summary>GET getitemsforcourseid?contentUnitId&amp;versionNumber: the course's avatar and guide types and its items.</summary>
        Reply GetItems(Call c)
        {
            Course course = State.CourseById(c["contentUnitId"]);
            if (course == null)
                return Error(404, "nocourse", "No course " + c["contentUnitId"]);
            return Json(new JObject
            {
                ["contentUnitId"] = course.ContentUnitId, ["avatarType"] = course.AvatarType, ["guideType"] = course.GuideType,
                ["items"] = new JArray(course.Items.Select(i => new JObject { ["id"] = i.Id, ["name"] = i.Name, ["customData"] = i.Tier, ["custom-data"] = i.Tier })),
            });
        }

        /// <summary>GET getpurchaseditems?contentUnitId&amp;userId.</summary>
        Reply GetPurchasedItems(Call c)
        {
            JObject p = Progress(c);
            return p == null ? Forbidden() : Json(new JObject { ["purchased"] = p["purchased"] });
        }

        /// <summary>POST purchaseitem {userId, contentUnitId, itemID}: buys an item of the course's catalogue once, for a subscriber to
        /// the course who holds its price in craft points (the saved player data's currency), which it takes off.</summary>
        Reply PurchaseItem(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            if (!State.Subscribed(Subject(c), c["contentUnitId"]))
                return Error(403, "nosubscription", "The user has no subscription to this course.");
            Course course = State.CourseById(c["contentUnitId"]);
            Item item = course?.Items.FirstOrDefault(i => string.Equals(i.Id, c["itemID"], StringComparison.OrdinalIgnoreCase));
            if (item == null)
                return Error(404, "itemnotfound", "No item " + c["itemID"] + " in this course.");
            var purchased = (JArray)p["purchased"];
            if (purchased.Any(x => (string)x == item.Id))
                return Error(409, "itemalreadypurchased", "The item is already owned.");
            int points = (int?)p["playerData"]?["currency"] ?? 0;
            if (points < item.Price)
                return Error(403, "notenoughpoints", "The item costs " + item.Price + " craft points; the user has " + points + ".");
            if (item.Price > 0)
                p["playerData"]["currency"] = points - item.Price;
            purchased.Add(item.Id);
            return Json(new JObject { ["result"] = true, ["purchased"] = purchased });
        }

        /// <summary>GET getplayerdata?userId&amp;contentUnitId: what saveplayerdata stored, or null.</summary>
        Reply GetPlayerData(Call c)
        {
            JObject p = Progress(c);
            return p == null ? Forbidden() : Json(p["playerData"] ?? JValue.CreateNull());
        }

        /// <summary>POST saveplayerdata {userId, contentUnitId, avatar, worldPosition, unit, lesson, activity, guide, currency}.
        /// The avatar comes back as a one-string array under avatarArray and avatar, avatar last before worldPosition.</summary>
        Reply SavePlayerData(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            var d = new JObject();
            if (!string.IsNullOrEmpty(c["avatar"]))
            {
                d["avatarArray"] = new JArray(c["avatar"]);
                d["avatar"] = new JArray(c["avatar"]);
            }
            foreach (string k in new[] { "worldPosition", "unit", "lesson", "activity", "guide" })
                d[k] = c[k] ?? "";
            d["currency"] = c.Int("currency");
            p["playerData"] = d;
            return Json(new JObject { ["result"] = true });
        }

        /// <summary>POST createuserrewardforclassplay?contentUnitId with body [{userId, value}]: a teacher's class rewards.</summary>
        Reply ClassRewards(Call c)
        {
            if (!c.User.IsTeacher)
                return Forbidden();
            var given = c.Body as JArray ?? new JArray();
            foreach (JToken r in given)
                ((JArray)State.ProgressOf((string)r["userId"], c["contentUnitId"])["rewards"]).Add(new JObject
                {
                    ["value"] = r["value"]?.ToString(), ["dateAwarded"] = Iso(DateTime.Now), ["awardedBy"] = c.User.Id, ["collected"] = false,
                });
            return Json(new JObject { ["result"] = true, ["count"] = given.Count });
        }

        /// <summary>GET getclassrewards?userId&amp;contentUnitId: the rewards not yet collected.</summary>
        Reply GetClassRewards(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            var open = p["rewards"].Where(r => !(bool)r["collected"]).ToList();
            return Json(new JObject
            {
                ["rewards"] = new JArray(open.Select(r => new JObject { ["value"] = r["value"], ["dateAwarded"] = r["dateAwarded"] })),
                ["Rewards"] = new JArray(open.Select(r => new JObject { ["value"] = r["value"], ["date-awarded"] = r["dateAwarded"] })),
            });
        }

        /// <summary>POST updateclassrewardsascollected {userId, contentUnitId}.</summary>
        Reply CollectClassRewards(Call c)
        {
            JObject p = Progress(c);
            if (p == null)
                return Forbidden();
            int n = 0;
            foreach (JToken r in p["rewards"].Where(r => !(bool)r["collected"]))
            {
                r["collected"] = true;
                n++;
            }
            return Json(new JObject { ["result"] = true, ["collected"] = n });
        }

        /// <summary>POST submitopengradableactivities {userId, contentUnitId, answers, hybridAnswers, activitySetId, timeSpent}.</summary>
        Reply SubmitOpenGradable(Call c)
        {
            string user = Subject(c);
            if (user == null)
                return Forbidden();
            var a = new Assessment
            {
                Id = State.Assessments.Count + 1, UserId = user, ContentUnitId = c["contentUnitId"], ActivitySetId = c["activitySetId"],
                Answers = c.Fields.GetValue("answers", StringComparison.OrdinalIgnoreCase), HybridAnswers = c["hybridAnswers"], TimeSpent = c["timeSpent"], Created = DateTime.Now,
            };
            a.Attempt = State.Assessments.Count(x => x.UserId == user && x.ActivitySetId == a.ActivitySetId) + 1;
            State.Assessments.Add(a);
            return Json(new JObject { ["result"] = true, ["userAssessmentId"] = a.Id });
        }

        static JObject PlayJson(Assessment a) => new JObject
        {
            ["activitySetId"] = a.ActivitySetId, ["userAssessmentId"] = a.Id, ["answers"] = a.Answers ?? new JArray(), ["hybridAnswers"] = a.HybridAnswers ?? "{}",
            ["playCount"] = a.Attempt, ["marked"] = a.Graded, ["score"] = a.Graded ? a.TeacherScore : 0, ["teacherScore"] = a.Graded ? a.TeacherScore : (int?)null,
            ["highScore"] = a.Graded ? a.TeacherScore : 0, ["totalScore"] = a.Graded ? a.TeacherScore : 0, ["timeSpent"] = a.TimeSpent,
        };

        /// <summary>GET retrieveopengradableactivities?userId&amp;contentUnitId[&amp;PreviousAttempt]: the latest submission per
        /// activity set (with PreviousAttempt: the latest marked one).</summary>
        Reply RetrieveOpenGradables(Call c)
        {
            string user = Subject(c);
            if (user == null)
                return Forbidden();
            bool marked = c.Flag("PreviousAttempt");
            var plays = State.Assessments.Where(a => a.UserId == user && a.ContentUnitId == c["contentUnitId"] && (!marked || a.Graded))
                .GroupBy(a => a.ActivitySetId).Select(g => PlayJson(g.Last()));
            return Json(new JObject { ["activityPlays"] = new JArray(plays) });
        }

        /// <summary>GET isActivityPendingForReview?contentunitid&amp;ActivitySetId: true while the caller's latest submission is unmarked.</summary>
        Reply PendingForReview(Call c)
        {
            Assessment a = State.Assessments.LastOrDefault(x => x.UserId == c.User.Id && x.ContentUnitId == c["contentunitid"] && x.ActivitySetId == c["ActivitySetId"]);
            return Json(a != null && !a.Graded);
        }

        /// <summary>POST UpdateActivityStatus {userAssessmentId}: the marked work has been viewed.</summary>
        Reply UpdateActivityStatus(Call c)
        {
            Assessment a = State.Assessments.FirstOrDefault(x => x.Id == c.Int("userAssessmentId") && (x.UserId == c.User.Id || c.User.IsTeacher));
            if (a == null)
                return Error(404, "noassessment", "No such user assessment.");
            a.Viewed = true;
            return Json(new JObject { ["result"] = true });
        }

        /// <summary>GET getnotificationforgradable?classId&amp;IsStudentNotification: the caller's own submissions, or (teacher) those of
        /// the class's students, with lesson and unit names from the course manifest.</summary>
        Reply Notifications(Call c)
        {
            Group g = State.Classes.FirstOrDefault(x => x.Id == c["classId"] && x.Members.Contains(c.User.Id));
            bool own = c.Flag("IsStudentNotification") || !c.User.IsTeacher;
            var users = own ? new List<string> { c.User.Id } : g?.Members ?? new List<string>();
            var manifests = new Dictionary<string, JObject>();
            var result = new JArray();
            foreach (Assessment a in State.Assessments.Where(x => users.Contains(x.UserId)))
            {
                if (!manifests.ContainsKey(a.ContentUnitId))
                    manifests[a.ContentUnitId] = Manifest(a.ContentUnitId) ?? new JObject();
                JObject m = manifests[a.ContentUnitId];
                JToken lesson = m.SelectTokens("lessons[*]").FirstOrDefault(l => l["activitySets"]?.Any(s => (string)s == a.ActivitySetId) == true);
                JToken unit = m.SelectTokens("units[*]").FirstOrDefault(u => lesson != null && u["lessons"]?.Any(l => (string)l == (string)lesson["lessonId"]) == true);
                User u = State.UserById(a.UserId);
                result.Add(new JObject
                {
                    ["userAssessmentId"] = a.Id, ["activitySetId"] = a.ActivitySetId, ["contentUnitId"] = a.ContentUnitId, ["solrarelAccountID"] = a.UserId,
                    ["fullName"] = u.FirstName + " " + u.LastName, ["lessonRefId"] = (string)lesson?["lessonId"], ["lessonName"] = (string)lesson?["title"],
                    ["unitName"] = (string)unit?["title"], ["activityName"] = (string)m.SelectTokens("activitySets[*]").FirstOrDefault(s => (string)s["activitySetId"] == a.ActivitySetId)?["title"],
                    ["isGradable"] = 1, ["isGraded"] = a.Graded ? 2 : 1, ["isFinalScore"] = a.Graded, ["userScore"] = a.Graded ? a.TeacherScore : 0,
                    ["maxScore"] = (a.Answers?.SelectTokens("$..max_score").Sum(x => (int)x) ?? 0).ToString(), ["attemptNo"] = a.Attempt,
                    ["createdDate"] = Iso(a.Created), ["isViewed"] = a.Viewed,
                });
            }
            return Json(new JObject { ["result"] = result });
        }
    }
}
