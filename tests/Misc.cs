using System.IO;
using System.Linq;
using Analytics;
using TORLAVAN.IXVALIN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Misc
{
    [Fact]
    public void TheScreenViewsClicksAndSessionOfASignInReachTheAnalyticsCache()
    {
        using (Run run = new Run())
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            int before = AnalyticsCache.Hits.Count;
            Assert.True(run.SignIn("anna", "anna-pw"));
            var hits = AnalyticsCache.Hits.Skip(before).ToList();
            Assert.Contains(hits, h => h.kind == "event" && (string)h.fields["label"] == "OIDC Sign In" && (string)h.fields["screen"] == "Show OIDCRedirectScreen");
            Assert.Contains(hits, h => h.kind == "screenview" && (string)h.fields["screen"] == "OIDC login page");
            Assert.Contains(hits, h => h.kind == "session" && (string)h.fields["userId"] == UserProxy.instance.activeUserID && h.fields["userType"].Equals(Analytics.Analytics.UserType.Student));
        }
    }

    [Fact]
    public void LocalisedTextFollowsTheLanguageAndShowsTheDefaultForUnknownKeys()
    {
        using (Run run = new Run(withBackend: false))
        {
            Assert.True(run.Until(() => run.Shows("== ViewLogin")));
            run.Player.Execute("click buttonSignIn");
            const string noInternet = "errorText: No internet connection. Please connect to the internet and try again.";
            Assert.True(run.Until(() => run.Shows(noInternet)));
            LocalisedText error = Object.FindObjectsOfType<LocalisedText>().Single(t => t.Key == "[ERROR]oidc_no_internet");
            error.text = "stale";
            LocalisationController.instance.Load();
            Assert.True(run.Shows(noInternet));
            error.SetKey("noSuchKey");
            Assert.Equal(LocalisationController.kDefaultString, error.text);
        }
    }

    [Fact]
    public void TheSignCookieFlagOfTheCdnConfigHidesTheSignedCookieStepOfSignIn()
    {
        string file = Path.Combine(Backend.BackendServer.Home, "Cdn", "menuconfig", "meeplatform", "functionality_show_hide.json");
        string shipped = File.ReadAllText(file);
        try
        {
            File.WriteAllText(file, shipped.Replace("\"signCookie\":true", "\"signCookie\":false"));
            using (Run run = new Run())
            {
                Assert.True(run.Until(() => run.Shows("== ViewLogin")));
                Assert.True(run.SignIn("anna", "anna-pw"));
                Assert.False(FunctionalityShowHideProxy.CurrentFunctionalityShowHideComponents.SignCookie);
                Assert.DoesNotContain(run.Log, l => l.Contains("Set-Cookie"));
            }
        }
        finally
        {
            File.WriteAllText(file, shipped);
        }
    }

    [Fact]
    public void TheDebugMenuOpensAndTheUnlockAllFlagUnlocksActivitiesUntilItClearsThePrefs()
    {
        using (Run run = new Run())
        {
            run.Backend.GiveSubscription("anna", "b-navio-l1");
            Assert.True(run.SignIn("anna", "anna-pw"));
            Assert.True(run.Until(() => CourseProxy.instance.CurrentCourse != null, 60));
            // An open-gradable set waits for the teacher's marking once it is sent.
            ActivitySetVO set = CourseProxy.instance.CurrentCourse.LookupActivitySets["set-2"];
            StudentProgressProxy.instance.SubmitOpenGradable(set, "{}", 10);
            Assert.True(StudentProgressProxy.instance.IsActivityLocked(set));
            DebugProxy.ToggleUnlockActivities(true);
            Assert.False(StudentProgressProxy.instance.IsActivityLocked(set));

            // No code opens the scene's menu: open it as a build that opens it would.
            var menu = Object.FindObjectOfType<utils.GameDebugMenuService>();
            Assert.DoesNotContain("(gui)", run.Player.Execute("show"));
            typeof(utils.DebugMenuBaseGUIService).GetProperty("IsVisible").SetValue(menu, true);
            run.Player.Step(0.1f);
            Assert.Contains("(gui) label: " + run.Location, run.Player.Execute("show"));
            run.Player.Execute("click Island Selection");
            Assert.True(run.Until(() => run.Shows("(gui) label: Select an Island") && !run.Shows("Clear PlayerPrefs")));
            run.Player.Execute("click Back");
            run.Player.Execute("click Clear PlayerPrefs");
            Assert.True(run.Until(() => !DebugProxy.IsDebugUnlockAllActivities));
            Assert.True(StudentProgressProxy.instance.IsActivityLocked(set));
        }
    }
}
