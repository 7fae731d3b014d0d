// Stands in for the backend servers' storage: the state the stand-in keeps in memory, seeded from Data/seed.json
// beside the assembly and, when a folder is given, saved to <folder>/state.json so that a new start keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class User
    {
        public string Id, UserName, Password, FirstName, LastName;
        public List<string> Roles = new List<string>();
        public bool Kmli, ForceMigrate;
        [JsonIgnore] public bool IsTeacher => Roles.Contains("ACE Teacher");
    }

    public class Group
    {
        public string Id, Name, Type = "class", JoiningCode, OrgCode, BundleId;
        public List<string> Members = new List<string>();
    }

    /// <summary>A product bundle; each component becomes one subscription object for a subscriber.</summary>
    public class Bundle
    {
        public string Id, Stage, Level, Description, RelatedBundle;
        public List<Component> Components = new List<Component>();
    }

    public class Component
    {
        public string Type, ExternalId, Name;
        public string MobileAccess = "available";
        /// <summary>Null: every subscriber gets it; else only users with this role.</summary>
        public string Role;
    }

    public class Course
    {
        public string ContentUnitId, Manifest, AvatarType, GuideType;
        public List<Item> Items = new List<Item>();
    }

    public class Item
    {
        public string Id, Name, Tier;
        /// <summary>Craft points that purchaseitem takes for it.</summary>
        public int Price;
    }

    public class Subscription
    {
        public string UserId, BundleId;
        public DateTime Start, End;
    }

    public class Session
    {
        public string Access, Refresh, IdToken, UserId;
        public DateTime AccessExpires, RefreshExpires;
    }

    /// <summary>One open-gradable submission (a user assessment) and its marking.</summary>
    public class Assessment
    {
        public int Id, Attempt;
        public string UserId, ContentUnitId, ActivitySetId, HybridAnswers, TimeSpent;
        public JToken Answers;
        public DateTime Created;
        public bool Graded, Viewed;
        public int TeacherScore;
    }

    public class State
    {
        public JObject Clients, AppVersion;
        public List<User> Users = new List<User>();
        public List<Group> Classes = new List<Group>();
        public List<Bundle> Bundles = new List<Bundle>();
        public List<Course> Courses = new List<Course>();
        public List<Subscription> Subscriptions = new List<Subscription>();
        public List<Session> Sessions = new List<Session>();
        public List<string> Machines = new List<string>();
        /// <summary>Per "userId|contentUnitId": playerData, results, purchased, rewards, medals.</summary>
        public Dictionary<string, JObject> Progress = new Dictionary<string, JObject>();
        public List<Assessment> Assessments = new List<Assessment>();
        /// <summary>Per user id: the uploaded avatar image (mime type and base64 bytes).</summary>
        public Dictionary<string, JObject> Avatars = new Dictionary<string, JObject>();

        public User UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

        public User UserByName(string name) => Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));

        public Course CourseById(string id) => Courses.FirstOrDefault(c => c.ContentUnitId == id);

        public JObject ProgressOf(string userId, string contentUnitId)
        {
            string key = userId + "|" + contentUnitId;
            if (!Progress.TryGetValue(key, out JObject p))
                Progress[key] = p = new JObject { ["results"] = new JObject(), ["purchased"] = new JArray(), ["rewards"] = new JArray(), ["medals"] = new JArray() };
            return p;
        }

        /// <summary>The user's subscriptions whose period holds now.</summary>
        public IEnumerable<Subscription> ActiveSubscriptions(string userId)
        {
            DateTime now = DateTime.Now;
            return Subscriptions.Where(s => s.UserId == userId && s.Start <= now && s.End > now);
        }

        /// <summary>True when one of the user's active subscriptions carries the content unit.</summary>
        public bool Subscribed(string userId, string contentUnitId)
        {
            return ActiveSubscriptions(userId).Any(s => Bundles.Any(b => b.Id == s.BundleId && b.Components.Any(c => c.ExternalId == contentUnitId)));
        }

        public static State Load(string file)
        {
            return JsonConvert.DeserializeObject<State>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public void Save(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(this, Formatting.Indented));
            File.Move(file + ".tmp", file, true);
        }
    }
}
