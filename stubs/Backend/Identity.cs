// Stands in for the sign-in servers: the OIDC identity server (sign-in page, /connect/token), the ACE password grant,
// and the core platform's authentication calls (machine identifier, OIDC page URL, ID-token refresh, keep-me-logged-in,
// CDN signed cookies). Tokens are random strings kept in the state's sessions.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        const int AccessSeconds = 43199;

        Session NewSession(User u)
        {
            State.Sessions.RemoveAll(s => s.RefreshExpires < DateTime.Now);
            var s = new Session
            {
                Access = NewToken(), Refresh = NewToken(), IdToken = NewToken(), UserId = u.Id,
                AccessExpires = DateTime.Now.AddSeconds(AccessSeconds), RefreshExpires = DateTime.Now.AddDays(14)
            };
            State.Sessions.Add(s);
            return s;
        }

        JObject TokenJson(Session s)
        {
            User u = State.UserById(s.UserId);
            return new JObject
            {
                ["access_token"] = s.Access, ["refresh_token"] = s.Refresh, ["id_token"] = s.IdToken, ["token_type"] = "Bearer",
                ["expires_in"] = AccessSeconds, ["userId"] = u.Id, ["username"] = u.UserName,
                [".issued"] = s.AccessExpires.AddSeconds(-AccessSeconds).ToUniversalTime().ToString("r"), [".expires"] = s.AccessExpires.ToUniversalTime().ToString("r"),
            };
        }

        /// <summary>POST identity/connect/token (refresh_token grant) and aceapi/acecoreauth/meeplatform/oauth/token (password grant).</summary>
        Reply Token(Call c)
        {
            if (c["client_id"] != (string)State.Clients["clientId"] || !string.Equals(c["client_secret"], (string)State.Clients["clientSecret"], StringComparison.OrdinalIgnoreCase))
                return Error(401, "invalid_client", "Unknown client.");
            if (c["grant_type"] == "password")
            {
                User u = State.UserByName(c["username"]);
                if (u == null || u.Password != c["password"])
                    return Error(400, "invalid_grant", "The user name or password is incorrect.");
                return Json(TokenJson(NewSession(u)));
            }
            if (c["grant_type"] == "refresh_token")
            {
                Session s = State.Sessions.FirstOrDefault(x => x.Refresh == c["refresh_token"] && x.RefreshExpires > DateTime.Now);
                if (s == null)
                    return Error(400, "invalid_grant", "The refresh token is not valid.");
                s.Access = NewToken();
                s.Refresh = NewToken();
                s.IdToken = NewToken();
                s.AccessExpires = DateTime.Now.AddSeconds(AccessSeconds);
                return Json(TokenJson(s));
            }
            return Error(400, "unsupported_grant_type", "grant_type must be password or refresh_token.");
        }

        /// <summary>GET/POST identity/login: the OIDC sign-in page. A POST of good credentials answers a page holding the
        /// tokens message in &lt;script type="application/json" id="oidc-tokens"&gt;; its retriveToken() passes it to Unity.call.</summary>
        Reply LoginPage(Call c)
        {
            const string script = "<script>function main(os){}function retriveToken(){var t=document.getElementById('oidc-tokens');if(t)Unity.call(t.textContent);}</script>";
            string error = "";
            if (c.Method == "POST")
            {
                User u = State.UserByName(c["username"]);
                if (u != null && u.Password == c["password"])
                {
                    Session s = NewSession(u);
                    var message = new JObject { ["name"] = "Tokens", ["response"] = new JObject { ["accessToken"] = s.Access, ["refreshToken"] = s.Refresh } };
                    return Html("Signed in", "<p>Signed in as " + WebUtility.HtmlEncode(u.UserName) + ".</p><script type=\"application/json\" id=\"oidc-tokens\">" + message.ToString(Formatting.None) + "</script>", script);
                }
                error = "<p id=\"error\">The user name or password is incorrect.</p>";
            }
            return Html("Sign in", error + "<form id=\"login\" method=\"post\" action=\"" + WebUtility.HtmlEncode(c.Req.RawUrl) + "\">"
                + "<input type=\"text\" name=\"username\"><input type=\"password\" name=\"password\"><button type=\"submit\" name=\"signin\">Sign in</button></form>", script);
        }

        /// <summary>GET [..]token/refresh with header IDToken: the ID token of the caller's session.</summary>
        Reply AceTokenRefresh(Call c)
        {
            if (c.Req.Headers["IDToken"] != c.Session.IdToken)
                return Error(401, "invalididtoken", "The ID token does not belong to this session.");
            return Json(new JObject { ["result"] = true, ["userId"] = c.User.Id });
        }

        /// <summary>POST [coreplatform/]getmachineidentifier {os, isNativeApp, browser}.</summary>
        Reply MachineIdentifier(Call c)
        {
            string uuid = Guid.NewGuid().ToString();
            State.Machines.Add(uuid);
            return Json(new JObject { ["uuid"] = uuid, ["os"] = c["os"] });
        }

        /// <summary>GET [oidcintegration/]getresponseurl?platform&amp;isRegistration&amp;appURL&amp;isLoadTest&amp;machineIdentifier.</summary>
        Reply ResponseUrl(Call c)
        {
            string machine = c["machineIdentifier"];
            if (machine != null && !State.Machines.Contains(machine))
                return Error(400, "invalidmachineidentifier", "Unknown machine identifier.");
            string url = Root + "identity/login?" + string.Join("&", new[] { "machineIdentifier", "platform", "appURL", "isRegistration" }
                .Where(k => c[k] != null).Select(k => k + "=" + Uri.EscapeDataString(c[k])));
            return Json(new JObject { ["redirectionUrl"] = url });
        }

        /// <summary>POST addupdatekmli {isKMLI}.</summary>
        Reply UpdateKmli(Call c)
        {
            c.User.Kmli = c.Flag("isKMLI");
            return Json(new JObject { ["result"] = true, ["isKMLI"] = c.User.Kmli });
        }

        /// <summary>GET coreplatform/getcloudfrontsignedcookie?isKmliChecked: CloudFront-style cookies in Set-Cookie headers.</summary>
        Reply SignedCookies(Call c)
        {
            DateTime until = c.Flag("isKmliChecked") ? c.Session.RefreshExpires : c.Session.AccessExpires;
            string policy = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JObject { ["user"] = c.User.Id, ["until"] = Iso(until) }.ToString(Formatting.None)));
            // CloudFront itself signs the policy with RSA using the key pair's private key and
            // sends the signature in URL-safe Base64. This stub instead sends a lowercase hex
            // SHA-256 hash of the policy joined to the session's refresh token, with a fixed key
            // pair id.
            string signature = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(policy + c.Session.Refresh))).ToLowerInvariant();
            Reply r = Json(new JObject { ["result"] = true, ["expires"] = Iso(until) });
            foreach (string cookie in new[] { "CloudFront-Policy=" + policy, "CloudFront-Signature=" + signature, "CloudFront-Key-Pair-Id=standin" })
                r.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>("Set-Cookie", cookie + "; Path=/"));
            return r;
        }
    }
}
