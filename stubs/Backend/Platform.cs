// Stands in for the SOLRAREL platform servers: the MEC API (health check, account, groups, avatars, subscriptions,
// activation codes, resource launch) and the core platform's class joining calls. Subscriptions come only from the
// test-only BackendServer.GiveSubscription; every activation code is refused.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>GET UserAccessControlService/Account/HealthCheck: the server time as a JSON string.</summary>
        Reply HealthCheck(Call c) => Json((DateTime.Now + ClockOffset).ToString("yyyy-MM-ddTHH:mm:ss.fff"));

        static JObject UserJson(User u) => new JObject
        {
            ["id"] = u.Id, ["userId"] = u.Id, ["username"] = u.UserName, ["firstName"] = u.FirstName, ["lastName"] = u.LastName,
        };

        /// <summary>GET UserAccessControlService/Account/GetCurrentUser.</summary>
        Reply GetCurrentUser(Call c)
        {
            JObject j = UserJson(c.User);
            j[".issued"] = c.Session.AccessExpires.AddSeconds(-AccessSeconds).ToUniversalTime().ToString("r");
            return Json(j);
        }

        /// <summary>GET UserAccessControlService/Account/IsAuthorized: the user with its roles.</summary>
        Reply IsAuthorized(Call c)
        {
            JObject j = UserJson(c.User);
            j["roles"] = new JArray(c.User.Roles);
            j["isAuthorized"] = true;
            return Json(j);
        }

        static JObject GroupJson(Group g) => new JObject { ["id"] = g.Id, ["name"] = g.Name, ["type"] = g.Type };

        /// <summary>UserAccessControlService/Groups: GET (the user's groups), GET {id}, GET {id}/Members, POST Join {value}.</summary>
        Reply Groups(Call c)
        {
            string[] rest = c.Seg.SkipWhile(s => !s.Equals("Groups", StringComparison.OrdinalIgnoreCase)).Skip(1).ToArray();
            if (rest.Length == 0)
                return Json(new JArray(State.Classes.Where(g => g.Members.Contains(c.User.Id)).Select(GroupJson)));
            if (rest[0].Equals("Join", StringComparison.OrdinalIgnoreCase))
            {
                Group joined = State.Classes.FirstOrDefault(x => string.Equals(x.JoiningCode, c["value"], StringComparison.OrdinalIgnoreCase));
                if (joined == null)
                    return Error(404, "invalidjoiningcode", "No class has this joining code.");
                if (joined.Members.Contains(c.User.Id))
                    return Error(409, "duplicategroupmember", "The user is already a member of this class.");
                joined.Members.Add(c.User.Id);
                return Json(GroupJson(joined));
            }
            Group g = State.Classes.FirstOrDefault(x => x.Id == rest[0] && x.Members.Contains(c.User.Id));
            if (g == null)
                return Error(404, "findgroup_failed", "No such class for this user.");
            if (rest.Length == 1)
            {
                JObject j = GroupJson(g);
                j["groupSubscriptions"] = g.BundleId == null ? new JArray() : new JArray(new JObject { ["productBundleId"] = g.BundleId });
                return Json(j);
            }
            return Json(new JArray(g.Members.Select(State.UserById).Select(u =>
            {
                JObject j = UserJson(u);
                j["userType"] = u.IsTeacher ? "teacher" : "default";
                return j;
            })));
        }

        /// <summary>UserAccessControlService/UserAvatar: PUT (multipart image of the caller), GET {userId} (the stored image).</summary>
        Reply Avatars(Call c)
        {
            if (c.Method == "PUT" || c.Method == "POST")
            {
                byte[] raw = c.Raw;
                string type = c.Req.ContentType ?? "application/octet-stream";
                Match b = Regex.Match(type, "boundary=\"?([^\";]+)");
                if (b.Success)
                {
                    // Latin-1 maps bytes to chars one to one, so indices in the text are indices in the bytes.
                    string text = Encoding.Latin1.GetString(raw), boundary = "--" + b.Groups[1].Value;
                    int start = text.IndexOf(boundary), head = text.IndexOf("\r\n\r\n", start) + 4, end = text.IndexOf("\r\n" + boundary, head);
                    Match t = Regex.Match(text.Substring(start, head - start), "Content-Type:\\s*([^\\s;]+)", RegexOptions.IgnoreCase);
                    type = t.Success ? t.Groups[1].Value : "application/octet-stream";
                    raw = raw[head..end];
                }
                State.Avatars[c.User.Id] = new JObject { ["type"] = type, ["data"] = Convert.ToBase64String(raw) };
                return Json(new JObject { ["result"] = true, ["size"] = raw.Length });
            }
            string id = c.Seg[c.Seg.Length - 1];
            if (!State.Avatars.TryGetValue(id, out JObject a))
                return Error(404, "noavatar", "The user has no avatar.");
            return new Reply { Type = (string)a["type"], Body = Convert.FromBase64String((string)a["data"]) };
        }

        /// <summary>GET Svc/Subscription/Search?status=active: one object per component of each subscribed bundle.</summary>
        Reply SearchSubscriptions(Call c)
        {
            bool activeOnly = c["status"] == "active";
            var list = new JArray();
            foreach (Subscription s in activeOnly ? State.ActiveSubscriptions(c.User.Id) : State.Subscriptions.Where(x => x.UserId == c.User.Id))
            {
                Bundle b = State.Bundles.First(x => x.Id == s.BundleId);
                foreach (Component k in b.Components.Where(k => k.Role == null || c.User.Roles.Contains(k.Role)))
                    list.Add(new JObject
                    {
                        ["id"] = b.Id + ":" + k.Type + ":" + c.User.Id,
                        ["status"] = s.End > DateTime.Now ? "active" : "expired",
                        ["typeData"] = new JObject { ["type"] = k.Type, ["externalId"] = k.ExternalId },
                        ["mobileAccess"] = k.MobileAccess,
                        ["translations"] = new JObject { ["en"] = new JObject { ["component"] = k.Name, ["title"] = b.Stage + " " + b.Level, ["desc"] = b.Description } },
                        ["bundles"] = new JArray(new JObject { ["id"] = b.Id, ["externalId"] = b.Id, ["name"] = new JObject { ["en"] = new JArray(b.Stage, b.Level) }, ["description"] = b.Description }),
                        ["history"] = new JArray(new JObject { ["startDate"] = Iso(s.Start), ["endDate"] = Iso(s.End) }),
                    });
            }
            return Json(list);
        }

        /// <summary>GET Svc/Subscription/RelatedBundles/NavioHybrid: hybrid bundles of the user's subscriptions and their classic bundles.</summary>
        Reply RelatedBundles(Call c)
        {
            return Json(new JArray(State.ActiveSubscriptions(c.User.Id).Select(s => State.Bundles.First(b => b.Id == s.BundleId)).Where(b => b.RelatedBundle != null)
                .Select(b => new JObject { ["bundle"] = b.Id, ["related-bundle"] = b.RelatedBundle })));
        }

        /// <summary>POST Svc/Subscription/Launch {ContentId, ResourceType, OS, Action}: redirects to the resource's page when subscribed.</summary>
        Reply Launch(Call c)
        {
            if (!State.Subscribed(c.User.Id, c["ContentId"]))
                return Error(403, "nosubscription", "The user has no subscription to this content.");
            return Redirect(Root + "portal/launch/" + Uri.EscapeDataString(c["ResourceType"] ?? "") + "?contentId=" + Uri.EscapeDataString(c["ContentId"]) + "&os=" + c["OS"]);
        }

        /// <summary>POST Svc/Subscription/ValidateActivationCode and RedeemActivationCode {activationcode}: always refused.</summary>
        Reply RefuseActivationCode(Call c) => Error(400, "invalidactivationcode", "The activation code " + c["activationcode"] + " is not valid.");

        Group GroupByCode(string code) => State.Classes.FirstOrDefault(g => string.Equals(g.JoiningCode, code, StringComparison.OrdinalIgnoreCase));

        /// <summary>GET management/validatejoiningcode?joiningCode: the class and its domain (organisation) code.</summary>
        Reply ValidateJoiningCode(Call c)
        {
            Group g = GroupByCode(c["joiningCode"]);
            if (g == null)
                return Json(new JObject { ["responseDescription"] = "invalidjoiningcode" });
            JObject j = GroupJson(g);
            j["domain"] = new JObject { ["code"] = g.OrgCode };
            j["responseDescription"] = "Success";
            return Json(j);
        }

        /// <summary>POST management/joinclassorinstitute {domainClassJoiningCode, joiningType, feTokenKey, orgCode, solrarelUserId}.</summary>
        Reply JoinClassOrInstitute(Call c)
        {
            Group g = GroupByCode(c["domainClassJoiningCode"]);
            if (g == null || g.OrgCode != c["orgCode"])
                return Json(new JObject { ["responseDescription"] = "Error: invalidjoiningcode" });
            if (c["solrarelUserId"] != c.User.Id)
                return Json(new JObject { ["responseDescription"] = "Error: the user id is not the signed-in user" });
            if (g.Members.Contains(c.User.Id))
                return Json(new JObject { ["responseDescription"] = "Error: duplicategroupmember" });
            g.Members.Add(c.User.Id);
            return Json(new JObject { ["responseDescription"] = "Success", ["groupId"] = g.Id });
        }
    }
}
