// Stands in for the backend, sign-in and CDN servers: an HTTP server on 127.0.0.1 answering the client's routes from
// the state it keeps (State.cs). The client's base URLs (Resources Data/EndpointInfo) point at it, one path prefix per
// server: /mec (platform MEC API), /api (core platform API), /aceapi (ACE API), /identity (sign-in server),
// /cdn-mep, /cdn-solrarel, /cdn-universal (CDN buckets, files from Cdn/); any other path is a plain web page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        HttpListener listener;
        string stateFile;
        readonly Dictionary<string, (bool open, Func<Call, Reply> handle)> routes;

        public State State { get; private set; }
        public int Port { get; private set; }
        public string Root => "http://127.0.0.1:" + Port + "/";

        /// <summary>The folder beside the assembly holding Data/seed.json, Data/manifests and Cdn/.</summary>
        public static string Home => Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "Backend");

        public BackendServer()
        {
            routes = new Dictionary<string, (bool, Func<Call, Reply>)>
            {
                // platform MEC API (Platform.cs)
                ["healthcheck"] = (true, HealthCheck),
                ["getcurrentuser"] = (false, GetCurrentUser),
                ["isauthorized"] = (false, IsAuthorized),
                ["search"] = (false, SearchSubscriptions),
                ["naviohybrid"] = (false, RelatedBundles),
                ["launch"] = (false, Launch),
                ["validateactivationcode"] = (false, RefuseActivationCode),
                ["redeemactivationcode"] = (false, RefuseActivationCode),
                ["validatejoiningcode"] = (false, ValidateJoiningCode),
                ["joinclassorinstitute"] = (false, JoinClassOrInstitute),
                // sign-in (Identity.cs)
                ["token"] = (true, Token),
                ["refresh"] = (false, AceTokenRefresh),
                ["getmachineidentifier"] = (true, MachineIdentifier),
                ["getresponseurl"] = (true, ResponseUrl),
                ["addupdatekmli"] = (false, UpdateKmli),
                ["getcloudfrontsignedcookie"] = (false, SignedCookies),
                // ACE learning API (Ace.cs)
                ["getapplicationbuildversion"] = (true, BuildVersion),
                ["redirect"] = (true, RedirectUser),
                ["identifyuser"] = (false, IdentifyUser),
                ["getactivityresults"] = (false, GetActivityResults),
                ["storeactivityresult"] = (false, StoreActivityResult),
                ["getitemsforcourseid"] = (false, GetItems),
                ["getpurchaseditems"] = (false, GetPurchasedItems),
                ["purchaseitem"] = (false, PurchaseItem),
                ["getplayerdata"] = (false, GetPlayerData),
                ["saveplayerdata"] = (false, SavePlayerData),
                ["getcoursecontent"] = (false, GetCourseContent),
                ["getrcfmanifest"] = (false, GetCourseContent),
                ["createuserrewardforactivityplay"] = (false, ActivityMedal),
                ["createuserrewardforclassplay"] = (false, ClassRewards),
                ["getclassrewards"] = (false, GetClassRewards),
                ["updateclassrewardsascollected"] = (false, CollectClassRewards),
                ["isactivitypendingforreview"] = (false, PendingForReview),
                ["updateactivitystatus"] = (false, UpdateActivityStatus),
                ["submitopengradableactivities"] = (false, SubmitOpenGradable),
                ["retrieveopengradableactivities"] = (false, RetrieveOpenGradables),
                ["getnotificationforgradable"] = (false, Notifications),
            };
        }

        /// <summary>Starts on the port of the base URLs in the output's Resources/Data/EndpointInfo.json, keeping
        /// state in dataRoot/backend (null: in memory only).</summary>
        public static BackendServer StartFromSettings(string dataRoot)
        {
            var info = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "EndpointInfo.json")));
            int port = new Uri(info.SelectToken("BaseURL.Live.SOLRAREL_MEC").ToString()).Port;
            return new BackendServer().Start(port, dataRoot == null ? null : Path.Combine(dataRoot, "backend"));
        }

        /// <summary>Listens on 127.0.0.1:port. State comes from stateFolder/state.json when it exists, else from the seed.</summary>
        public BackendServer Start(int port, string stateFolder = null)
        {
            Port = port;
            stateFile = stateFolder == null ? null : Path.Combine(stateFolder, "state.json");
            State = State.Load(stateFile != null && File.Exists(stateFile) ? stateFile : Path.Combine(Home, "Data", "seed.json"));
            listener = new HttpListener();
            listener.Prefixes.Add(Root);
            listener.Start();
            var l = listener;
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext context;
                    try { context = l.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true, Name = "Backend" }.Start();
            return this;
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        // ---- test-only calls (no HTTP route does these) ----

        /// <summary>How far the server's clock runs ahead of the machine's (the health check answers its time).</summary>
        public TimeSpan ClockOffset { get; set; }

        readonly Dictionary<string, int> failures = new Dictionary<string, int>();

        /// <summary>The route (its last path segment, e.g. "getplayerdata", or a CDN file's name, e.g. "set-1.zip") answers 500 the next given number of times.</summary>
        public void FailRoute(string route, int times)
        {
            lock (this)
                failures[route.ToLowerInvariant()] = times;
        }

        /// <summary>The only way a user gets a subscription: to every component of the bundle, for the given days from now.</summary>
        public void GiveSubscription(string userName, string bundleId, int days = 365)
        {
            GiveSubscription(userName, bundleId, DateTime.Now.AddMinutes(-1), DateTime.Now.AddDays(days));
        }

        public void GiveSubscription(string userName, string bundleId, DateTime start, DateTime end)
        {
            Edit(s =>
            {
                if (!s.Bundles.Any(b => b.Id == bundleId))
                    throw new ArgumentException("No bundle " + bundleId);
                s.Subscriptions.Add(new Subscription { UserId = s.UserByName(userName).Id, BundleId = bundleId, Start = start, End = end });
            });
        }

        /// <summary>A teacher marks the user's latest open-gradable submission for the activity set.</summary>
        public void GradeOpenGradable(string userName, string activitySetId, int teacherScore)
        {
            Edit(s =>
            {
                var a = s.Assessments.Last(x => x.UserId == s.UserByName(userName).Id && x.ActivitySetId == activitySetId);
                a.Graded = true;
                a.TeacherScore = teacherScore;
            });
        }

        /// <summary>Reads or changes the state under the server's lock, then saves it.</summary>
        public void Edit(Action<State> change)
        {
            lock (this)
            {
                change(State);
                Save();
            }
        }

        void Save()
        {
            if (stateFile != null)
                State.Save(stateFile);
        }

        // ---- requests and replies ----

        public class Call
        {
            public HttpListenerRequest Req;
            public string Method;
            public string[] Seg;
            public JObject Fields = new JObject();
            public JToken Body;
            public byte[] Raw;
            public Session Session;
            public User User;

            /// <summary>A query or body field (body wins), case-insensitive; null when absent.</summary>
            public string this[string name]
            {
                get
                {
                    JToken t = Fields.GetValue(name, StringComparison.OrdinalIgnoreCase);
                    return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
                }
            }

            public bool Flag(string name) => bool.TryParse(this[name], out bool b) && b;

            public int Int(string name) => int.TryParse(this[name], out int i) ? i : 0;
        }

        public class Reply
        {
            public int Status = 200;
            public string Type = "application/json; charset=utf-8", FilePath;
            public byte[] Body = new byte[0];
            public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        }

        static Reply Json(JToken t, int status = 200) => new Reply { Status = status, Body = Encoding.UTF8.GetBytes(t.ToString(Formatting.None)) };

        static Reply Html(string title, string body, string head = "") =>
            new Reply { Type = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><title>" + WebUtility.HtmlEncode(title) + "</title>" + head + "</head><body>" + body + "</body></html>") };

        /// <summary>The error form the client reads: the status, and a JSON body with exceptionCode and exceptionMessage.</summary>
        static Reply Error(int status, string code, string message) => Json(new JObject { ["exceptionCode"] = code, ["exceptionMessage"] = message }, status);

        static Reply Redirect(string url)
        {
            var r = new Reply { Status = 302 };
            r.Headers.Add(new KeyValuePair<string, string>("Location", url));
            return r;
        }

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        static string Iso(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss");

        static Dictionary<string, string> ParseQuery(string q)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in q.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                d[Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
            }
            return d;
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            Reply reply;
            try
            {
                var call = new Call { Req = req, Method = req.HttpMethod.ToUpperInvariant() };
                string path = req.RawUrl.Split('?')[0];
                call.Seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                foreach (var q in ParseQuery(req.RawUrl.Contains('?') ? req.RawUrl.Substring(req.RawUrl.IndexOf('?')) : ""))
                    call.Fields[q.Key] = q.Value;
                using (var ms = new MemoryStream())
                {
                    req.InputStream.CopyTo(ms);
                    call.Raw = ms.ToArray();
                }
                string text = Encoding.UTF8.GetString(call.Raw);
                if ((req.ContentType ?? "").Contains("x-www-form-urlencoded"))
                    call.Body = JObject.FromObject(ParseQuery(text));
                else if (text.TrimStart().StartsWith("{") || text.TrimStart().StartsWith("["))
                    call.Body = JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
                if (call.Body is JObject body)
                    foreach (var p in body.Properties())
                        call.Fields[p.Name] = p.Value;
                reply = Route(call);
            }
            catch (Exception e)
            {
                reply = Error(500, "servererror", e.Message);
            }
            HttpListenerResponse res = context.Response;
            try
            {
                res.StatusCode = reply.Status;
                res.ContentType = reply.Type;
                foreach (var h in reply.Headers)
                    res.AppendHeader(h.Key, h.Value);
                if (reply.FilePath != null)
                {
                    using (var f = File.OpenRead(reply.FilePath))
                    {
                        res.ContentLength64 = f.Length;
                        if (req.HttpMethod != "HEAD")
                            f.CopyTo(res.OutputStream);
                    }
                }
                else
                {
                    res.ContentLength64 = reply.Body.Length;
                    if (req.HttpMethod != "HEAD")
                        res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                res.Close();
            }
        }

        Reply Route(Call c)
        {
            string area = c.Seg.Length > 0 ? c.Seg[0].ToLowerInvariant() : "";
            if (area.StartsWith("cdn-"))
                return Failing(c) ?? Cdn(c);
            if (area != "mec" && area != "api" && area != "aceapi" && area != "identity")
                return Page(c);
            lock (this)
            {
                Reply r = Api(c);
                if (c.Method != "GET" && c.Method != "HEAD")
                    Save();
                return r;
            }
        }

        /// <summary>A 500 while FailRoute has failures left for the call's last path segment, else null.</summary>
        Reply Failing(Call c)
        {
            string name = c.Seg[c.Seg.Length - 1].ToLowerInvariant();
            lock (this)
            {
                if (!failures.TryGetValue(name, out int left) || left == 0)
                    return null;
                failures[name] = left - 1;
            }
            return Error(500, "servererror", "The server failed on purpose.");
        }

        Reply Api(Call c)
        {
            int group = Array.FindIndex(c.Seg, s => s.Equals("Groups", StringComparison.OrdinalIgnoreCase) || s.Equals("UserAvatar", StringComparison.OrdinalIgnoreCase));
            string name = c.Seg[c.Seg.Length - 1].ToLowerInvariant();
            (bool open, Func<Call, Reply> handle) route;
            if (Failing(c) is Reply failed)
                return failed;
            if (group > 0)
                route = (false, c.Seg[group].Equals("Groups", StringComparison.OrdinalIgnoreCase) ? Groups : Avatars);
            else if (c.Seg[0] == "identity")
                return name == "login" ? LoginPage(c) : name == "token" ? Token(c) : Page(c);
            else if (!routes.TryGetValue(name, out route))
                return Error(404, "notfound", "No route " + string.Join("/", c.Seg));
            if (!route.open)
            {
                c.Session = Authorize(c);
                if (c.Session == null)
                    return Error(401, "unauthorized", "A valid access token is needed.");
                c.User = State.UserById(c.Session.UserId);
            }
            return route.handle(c);
        }

        /// <summary>The session of a live access token sent as "Authorization: Bearer" or in the "accesstoken" header.</summary>
        Session Authorize(Call c)
        {
            string bearer = c.Req.Headers["Authorization"];
            var tokens = new[] { bearer != null && bearer.StartsWith("Bearer ") ? bearer.Substring(7).Trim() : null, c.Req.Headers["accesstoken"] };
            return State.Sessions.FirstOrDefault(s => tokens.Contains(s.Access) && s.AccessExpires > DateTime.Now);
        }
    }
}
