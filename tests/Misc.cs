/*
 * Two sign-in tests: one checks the event, screen-view and session hits that the sign-in adds to
 * the analytics cache, and one turns the CDN's signCookie flag off on disk before a run and checks
 * the app read it.
 */
using System.IO;
using System.Linq;
using Analytics;
using TORLAVAN.Model;
using Xunit;

public class Misc
{
    [Fact]
    public void TheScreenViewsClicksAndSessionOfASignInReachTheAnalyticsCache()
    {
        using (Run run = new Run())
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            // Counted before sign-in so only the hits it adds are checked.
            int before = AnalyticsCache.Hits.Count;
            Assert.True(run.SignIn("anna", "anna-pw"));
            var hits = AnalyticsCache.Hits.Skip(before).ToList();
            Assert.Contains(hits, h => h.kind == "event" && (string)h.fields["label"] == "OIDC Sign In" && (string)h.fields["screen"] == "Show OIDCRedirectScreen");
            Assert.Contains(hits, h => h.kind == "screenview" && (string)h.fields["screen"] == "OIDC login page");
            Assert.Contains(hits, h => h.kind == "session" && (string)h.fields["userId"] == UserProxy.instance.activeUserID && h.fields["userType"].Equals(Analytics.Analytics.UserType.Student));
        }
    }

    [Fact]
    public void TheSignCookieFlagOfTheCdnConfigHidesTheSignedCookieStepOfSignIn()
    {
        // The backend's shipped config file is edited in place and shared by later runs, so the
        // finally block writes the original text back even when an assertion fails.
        string file = Path.Combine(Backend.BackendServer.Home, "Cdn", "menuconfig", "meeplatform", "functionality_show_hide.json");
        string shipped = File.ReadAllText(file);
        try
        {
            // Replace matches only the exact text "signCookie":true with no spaces; any other
            // spelling leaves the file as shipped.
            File.WriteAllText(file, shipped.Replace("\"signCookie\":true", "\"signCookie\":false"));
            using (Run run = new Run())
            {
                Assert.True(run.Until(() => run.Shows("== ViewLogin")));
                Assert.True(run.SignIn("anna", "anna-pw"));
                Assert.False(FunctionalityShowHideProxy.CurrentFunctionalityShowHideComponents.SignCookie);
                // With the flag off, no log line mentions a Set-Cookie header.
                Assert.DoesNotContain(run.Log, l => l.Contains("Set-Cookie"));
            }
        }
        finally
        {
            File.WriteAllText(file, shipped);
        }
    }
}
